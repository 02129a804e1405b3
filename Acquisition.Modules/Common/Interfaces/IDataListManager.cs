/*
 * Contract for a paged list loader: Data accumulates items, DataList carries the latest page
 * state, and LoadAsync, Clear and IsLoading drive loading, which reports through three outcome
 * events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixriren.Api.Common.Models;

namespace Acquisition.Modules.Common.Interfaces
{
  public interface IDataListManager<T>
    {
        event EventHandler<DataListManagerEventArgs<T>> OnLoaded;
        event EventHandler<DataListManagerEventArgs<T>> OnLoadCanceled;
        event EventHandler<DataListManagerEventArgs<T>> OnLoadingError;

        List<T> Data { get; set; }

        IDataList<T> DataList { get; }

        List<T> ShowableData { get; }

        Task LoadAsync(bool reload = false);

        void Clear();

        bool IsLoading { get; }
    }
}
