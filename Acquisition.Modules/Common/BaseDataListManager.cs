/*
 * Loads a list page by page for subclasses that supply LoadData. LoadAsync hands the current
 * DataList to LoadData as the pager info, appends the returned items to Data, keeps the returned
 * list as the new DataList, and raises OnLoaded or OnLoadingError. IsLoading, the current token
 * source and DataList are shared by overlapping loads, and a newer load causes an older load's
 * result to be dropped. Events go through the scheduler of the synchronization context that is
 * current when LoadAsync is called. If no such context exists,
 * TaskScheduler.FromCurrentSynchronizationContext throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Acquisition.Modules.Common.Interfaces;
using Ixriren.Api.Common;
using Ixriren.Api.Common.Models;
using Newtonsoft.Json;

namespace Acquisition.Modules.Common
{
    public abstract class BaseDataListManager<T> : IDataListManager<T>, IDisposable
    {
        public bool IsLoading { get; private set; }
        /// <summary>
        /// Replaced at the start of every load; a finishing load compares against it to learn
        /// whether it has been superseded.
        /// </summary>
        protected CancellationTokenSource _tokenSource;
        protected abstract Task<ApiDataHolder<IDataList<T>>> LoadData(IPagerInfo page);
        protected List<T> _data { get; set; }
        /// <summary>
        /// Holds the latest IDataList returned, with its Total and IsLastPage, while Data
        /// accumulates the items of every page.
        /// </summary>
        protected IDataList<T> _datalist {get;set;}
        public List<T> Data
        {
            get
            {
                return this._data;
            }
            set
            {
                this._data = value;
            }
        }

        public virtual IDataList<T> DataList
        {
            get
            {
                this._datalist = this._datalist ?? new DataList<T>();
                
                return this._datalist;
            }

            protected set
            {
                this._datalist = value;
            }

        }
        public virtual List<T> ShowableData { get { return this.Data; } }

        public event EventHandler<DataListManagerEventArgs<T>> OnLoadCanceled;
        public event EventHandler<DataListManagerEventArgs<T>> OnLoaded;
        public event EventHandler<DataListManagerEventArgs<T>> OnLoadingError;

        public event EventHandler<Dictionary<T, T>> OnDataRefreshed;

        public BaseDataListManager()
        {
            this.Data = new List<T>();
            this.DataList = new DataList<T>();
        }
        /// <summary>
        /// Replacing Data with a new list, rather than clearing it, leaves handlers that hold the
        /// old list with its contents; the empty OnLoaded comes before the reload.
        /// </summary>
        async void OnSystemSettingsChanged(object sender, EventArgs e)
        {
            this.Clear();

            this.Data = new List<T>();
            var context = TaskScheduler.FromCurrentSynchronizationContext();
            this.InvokeOnLoaded(context);
            await this.LoadAsync(true);
        }
        
        /// <summary>
        /// Resets paging and cancels a load that has not started yet; Data keeps its items.
        /// </summary>
        public virtual void Clear()
        {
            this.DataList = this.GetNewDataList();
            if (this._tokenSource != null)
            {
                this._tokenSource.Cancel();
            }
        }
        
        protected virtual IDataList<T> GetNewDataList()
        {
            return new DataList<T>();
        }

        /// <summary>
        /// Each OnLoaded triggers the next page until Data.Count equals Total; a Total of 0 stops
        /// the chain. The handler unsubscribes itself when the loop ends.
        /// </summary>
        public async Task LoadAllPagesAsync()
        {
            EventHandler<DataListManagerEventArgs<T>> loadEvent = null;
            loadEvent = async (sender, e) =>
            {
                if (this.Data.Count == e.Data.Total)
                {
                    OnLoaded -= loadEvent;
                    return;
                }

                if (e.Data.Total > 0) await LoadAsync();
                else OnLoaded -= loadEvent;
            };

            OnLoaded += loadEvent;
            // This await ends once the first page is applied; later pages load through the handler
            // after it returns.
            await LoadAsync(true);
        }

        public async Task LoadAsync(bool reload = false)
        {
            var context = TaskScheduler.FromCurrentSynchronizationContext();

            if (reload)
            {
                if (this._tokenSource != null)
                {
                    this._tokenSource.Cancel();
                }

                this.DataList = this.GetNewDataList();
            }
            else
            {
                if (this.IsLoading)
                {
                    this.InvokeOnLoadCanceled(context);
                    return;
                }

                // A Total of 0 does not count as finished, so a fresh list always loads. For
                // example, Total 40 with IsLastPage true cancels, but Total 0 with IsLastPage true
                // still loads.
                if (this._datalist.IsLastPage && this._datalist.Total > 0)
                {
                    this.InvokeOnLoadCanceled(context);
                    return;
                }
            }
            
            this.IsLoading = true;

            // The token only prevents a task that has not started; once LoadData runs, its result
            // is still applied, unless a newer load has started meanwhile.
            var tokenSource = this._tokenSource = new CancellationTokenSource();
            // StartNew with an async lambda yields a Task<Task>; Unwrap makes the await wait for
            // the inner load, not just its start.
            await Task.Factory.StartNew(async () =>
            {
                var result = await this.LoadData(this.DataList);
                // Another LoadAsync has replaced _tokenSource meanwhile, so this result is dropped
                // without touching Data or IsLoading.
                if (tokenSource != this._tokenSource)
                    return;

                if (!result.HaveError)
                {
                    // Old items are cleared only when the new first page arrives, so they stay
                    // visible during a reload.
                    if (reload)
                        this.Data.Clear();

                    this.Data.AddRange(result.Data.Data);
                    this._datalist = result.Data;

                    this.InvokeOnLoaded(context);
                }
                else
                {
                    this.InvokeOnLoadingError(result.Ex, context);
                }

            }, this._tokenSource.Token).Unwrap();
        }

        void InvokeOnLoaded(TaskScheduler context)
        {
            // Reset before raising, so an OnLoaded handler, such as the one in LoadAllPagesAsync,
            // can start the next page at once.
            IsLoading = false;
            if (this.OnLoaded != null)
            {
                // DataList is read when the pool task runs, not when this is called; the handler
                // runs as a continuation on the captured scheduler.
                Task.Factory.StartNew(() => new DataListManagerEventArgs<T> { Data = this.DataList }).ContinueWith(task => {
                    this.OnLoaded.Invoke(this, task.Result);
                }, context);
            }
        }

        void InvokeOnLoadCanceled(TaskScheduler context)
        {
            // Leaves IsLoading alone: a turned-away call never set it, and a load in progress
            // still owns it.
            if (this.OnLoadCanceled != null)
            {
                Task.Factory.StartNew(() => new DataListManagerEventArgs<T> { Data = this.DataList }).ContinueWith(task => {
                    this.OnLoadCanceled.Invoke(this, task.Result);
                }, context);
            }
        }

        void InvokeOnLoadingError(Exception e, TaskScheduler context)
        {
            IsLoading = false;
            if (this.OnLoadingError != null)
            {
                Task.Factory.StartNew(() => new DataListManagerEventArgs<T> { Ex = e }).ContinueWith(task => {
                    this.OnLoadingError.Invoke(this, task.Result);
                }, context);
            }
        }

        public void InvokeOnDataRefreshed(T oldValue, T newValue)
        {
            // A null oldValue throws, because Dictionary keys cannot be null; this event is raised
            // on the caller's thread, unlike the load events.
            var dico = new Dictionary<T, T> { { oldValue, newValue } };
            this.OnDataRefreshed?.Invoke(this, dico);
        }
        public void Dispose()
        {
        }
    }

    public class DataListManagerEventArgs<T> : EventArgs
    {
        public IDataList<T> Data { get; set; }

        public Exception Ex { get; set; }
    }
}
