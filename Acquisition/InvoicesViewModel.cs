/*
 * Backs the list screen of purchase or sale documents, grouped by the day each was imported. The
 * DocumentsManager passed in does the loading, paging, searching, date filtering, deleting and
 * transmitting. This view model subscribes to its OnLoaded, OnLoadingError and OnDataRefreshed
 * events and mirrors the results into GroupedItems. A loaded page numbered 1 or lower replaces all
 * groups, while later pages are merged into the existing day groups. Deleting and sharing first
 * change the manager's data or the document, then patch the matching group in place instead of
 * reloading. AddHandlers detaches before it attaches, so calling it again does not subscribe
 * twice.
 */
using Acquisition.Helpers;
using Acquisition.Modules.Common;
using Acquisition.Modules.Documents;
using Acquisition.Pages.Helpers;
using Acr.UserDialogs;
using Ixriren.Api.CashManager.Documents.Models;
using Ixriren.Common.Singleton;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Wibci.LogicCommand;
using Xamarin.Forms;

namespace Acquisition
{
    public class InvoicesViewModel : BaseViewModel
    {
        /// <summary>
        /// One group per calendar day of ImportDate, keyed at midnight. Groups keep the order in
        /// which their days first arrived and are not re-sorted.
        /// </summary>
        public ObservableRangeCollection<Grouping<DateTime, Document>> GroupedItems { get; set; }
        public ICommand LoadItemsCommand { get; set; }
        public ICommand LoadMoreItemsCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        public ICommand AddCommand { get; set; }
        public ICommand ShareCommand { get; set; }
        public ICommand DeleteCommand { get; set; }
        public ICommand FilterImageTappedCommand { get; set; }

        public string SearchText { get; set; }
        /// <summary>
        /// The picker index is passed unchanged to FilterImportDate, so this list must keep the
        /// same order that the manager interprets.
        /// </summary>
        public List<string> DateFilters { get; set; }

        
        public readonly DocumentsManager DocMgr;
        private int _dateFilterTypeIndex = 0;
        
        public int DateFilterTypeIndex
        {
            get
            {
                return _dateFilterTypeIndex;
            }
            // Hands the index to the manager, which may start a reload; IsBusy follows the
            // manager's IsLoading. No property change is raised here.
            set
            {
                _dateFilterTypeIndex = value;
                
                if (DocMgr != null)
                {
                    DocMgr.FilterImportDate(value);
                    IsBusy = DocMgr.IsLoading;
                }
            }
        }


        /// <summary>
        /// Restores the manager's search text and date filter, so returning to the screen shows the
        /// previous state. Setting DateFilterTypeIndex here passes the manager's own index back to
        /// FilterImportDate.
        /// </summary>
        public InvoicesViewModel(DocumentsManager mgr) 
        {
            DocMgr = mgr;
            SearchText = mgr.SearchText;
            DateFilterTypeIndex = mgr.DateFilterIdx;
            // An exact type check: only PurchasesDocumentManager itself gets the purchases title,
            // and every other type, including subclasses, gets sales.
            Title = mgr.GetType() == typeof(PurchasesDocumentManager)? Resources.Resources.Purchases : Resources.Resources.Sales ;
            GroupedItems = new ObservableRangeCollection<Grouping<DateTime, Document>>();

            // Pull-to-refresh reloads from the start, while LoadMoreItemsCommand asks for the next
            // page.
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand(true));
            LoadMoreItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            SearchCommand = new Command<object>(async (p) => await Search(p));
            DeleteCommand = new Command(async (p) => await Delete((Document)p));
            ShareCommand = new Command(async (p) => await Share((Document)p));
            AddCommand = new Command(Add);
            // Focusing the picker passed as the command parameter opens its selection list.
            FilterImageTappedCommand = new Command<Picker>(ShowPicker);

            // Handlers are attached before showing data the manager already holds, so data from an
            // earlier visit appears without a network call.
            AddHandlers();
            
            if (DocMgr.Data.Count > 0)
                PrepareGroupedData(DocMgr.Data);

            DateFilters = new List<string>()
            {
                Resources.Resources.AllInvoices, Resources.Resources.CurrentMonth,
                Resources.Resources.PreviousMonth, Resources.Resources.CurrentYear,
                Resources.Resources.PreviousYear
            };
        }

        private void ShowPicker(Picker obj)
        {
            obj.Focus();
        }

        #region Covered Methods
       
        #region DocumentManager

        /// <summary>
        /// The busy state follows the manager, and the groups are left untouched.
        /// </summary>
        void DocMgr_OnLoadingError(object sender, DataListManagerEventArgs<Document> e)
        {
            IsBusy = DocMgr.IsLoading;
            UserDialogs.Instance.Toast(Resources.Resources.LoadingError);
        }

        void DocMgr_OnLoaded(object sender, DataListManagerEventArgs<Document> e)
        {
            IsBusy = DocMgr.IsLoading;

            // Page 1 after a refresh replaces everything, while page 3 is added to what is already
            // shown.
            if (e.Data.Page <= 1)
                GroupedItems.Clear();

            PrepareGroupedData(e.Data.Data);
        }

        /// <summary>
        /// Each key is the instance being shown and each value is its replacement;
        /// UpdateDocOnScreen matches them by Id within the day group.
        /// </summary>
        void DocMgr_OnDataRefreshed(object sender, Dictionary<Document, Document> e)
        {
            foreach (var kvp in e)
            {
                UpdateDocOnScreen(kvp.Key, kvp.Value);
            }
        }
   
        public void AddHandlers()
        {
            RemoveHandlers();
            DocMgr.OnLoaded += DocMgr_OnLoaded;
            DocMgr.OnLoadingError += DocMgr_OnLoadingError;
            DocMgr.OnDataRefreshed += DocMgr_OnDataRefreshed;
        }

        public void RemoveHandlers()
        {
            DocMgr.OnLoaded -= DocMgr_OnLoaded;
            DocMgr.OnLoadingError -= DocMgr_OnLoadingError;
            DocMgr.OnDataRefreshed -= DocMgr_OnDataRefreshed;
        }

        #endregion

        #region Tappables

        /// <summary>
        /// Blocked documents only get an alert. After confirmation the manager deletes the
        /// document, and result.Data reports success. The document is then removed from the
        /// manager's list and from the screen, but only if the list still contains it.
        /// </summary>
        private async Task Delete(Document doc)
        {
            if (!doc.IsDeleteable)
            {
                UserDialogs.Instance.Alert(Resources.Resources.InvoicePageBlockDelete);
                return;
            }

            var confirm = await UserDialogs.Instance.ConfirmAsync(
                string.Format(Resources.Resources.InvoicePageConfirmDelete, doc.Name), null,
                Resources.Resources.Yes, Resources.Resources.Cancel);

            if (confirm)
            {
                UserDialogs.Instance.ShowLoading(Resources.Resources.Loading);
                var result = await DocMgr.Delete(doc);

                if (result.Data)
                {
                    UserDialogs.Instance.HideLoading();

                    if (DocMgr.Data.Contains(doc))
                    {
                        DocMgr.Data.Remove(doc);
                        RemoveDocumentFromScreen(doc);
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Alert(Resources.Resources.InvoicePageErrorDelete);
                }   
            }
        }

        /// <summary>
        /// Sharing requires a transmittable document with no DuplicateId. On success the document
        /// is marked shared locally and its group redrawn, without reloading.
        /// </summary>
        private async Task Share(Document doc)
        {
            if (!doc.IsTransmittable)
            {
                UserDialogs.Instance.Alert(Resources.Resources.InvoicePageBlockShare);
                return;
            }
            if(doc.DuplicateId.HasValue){
                UserDialogs.Instance.Alert(Resources.Resources.TransmitError);
                return;
            }
            var confirm = await UserDialogs.Instance.ConfirmAsync(
                string.Format(Resources.Resources.InvoicePageConfirmShare, doc.Name), null,
                Resources.Resources.Yes,Resources.Resources.Cancel);

            if (confirm)
            {
                UserDialogs.Instance.ShowLoading(Resources.Resources.Loading);
                var result = await DocMgr.Transmit(doc);
                
                if (!result.HaveError)
                {
                    UserDialogs.Instance.HideLoading();
                    doc.SetLocalShared();
                   
                    UpdateDocOnScreen(doc);

                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Alert(Resources.Resources.InvoicePageErrorShare);
                }   
            }

        }

        private void Add()
        {
            // Starts photo capture for the manager's document type.
            App.CapturePhoto(DocMgr.DocumentType);
        }

        /// <summary>
        /// An empty search box is sent as null. Search reports whether a reload started; if so the
        /// groups are cleared, and the new results arrive through OnLoaded.
        /// </summary>
        private async Task Search(object parameter)
        {
            if (SearchText == "")
                SearchText = null;
            
            var reloaded = await DocMgr.Search(SearchText);
            IsBusy = reloaded;

            if (reloaded)
                GroupedItems.Clear();

        }

        #endregion

        #region Load Items Method

        /// <summary>
        /// Skipped while the manager is loading. Only a reload shows the busy indicator. Exceptions
        /// are swallowed because results and errors are reported through the manager's events.
        /// </summary>
        private async Task ExecuteLoadItemsCommand(bool reload = false)
        {
            if (DocMgr.IsLoading) return;

            IsBusy = reload;

            try
            {
                await DocMgr.LoadAsync(reload);
            }
            catch
            {
            }
        }

        #endregion
      
        #endregion

        #region Custom Methods

        /// <summary>
        /// Documents are bucketed by day. A day that already has a group is appended to with a
        /// Reset notification; a new day gets a group at the end. For example, a page holding one
        /// known day and one new day grows the first group and adds a second.
        /// </summary>
        private void PrepareGroupedData(List<Document> data)
        {
            var byDay = data.ToLookup(doc => new DateTime(doc.ImportDate.Year, doc.ImportDate.Month, doc.ImportDate.Day));

            var keys = byDay.Select(g => g.Key).ToList();

            foreach (var key in keys)
            {
                var group = GroupedItems.FirstOrDefault(d => d.Key == key);
                
                if (group != null)
                    group.AddRange(byDay[key], System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
                else
                    GroupedItems.Add(new Grouping<DateTime, Document>(key, byDay[key]));   
            }       
        }

        /// <summary>
        /// The document is looked up in the group for its import day. If the group becomes empty it
        /// is removed too, so no bare day header remains.
        /// </summary>
        private void RemoveDocumentFromScreen(Document doc)
        {
            var key = new DateTime(doc.ImportDate.Year, doc.ImportDate.Month, doc.ImportDate.Day);
            var group = GroupedItems.FirstOrDefault(d => d.Key == key);
            
            if (group.Contains(doc))
            {
                group.RemoveRange(new[] { doc });
           
                if (group.Count == 0)
                {
                    GroupedItems.RemoveRange(new[] { group });    
                }
            }


        }

        /// <summary>
        /// The document was changed in place, so only its group needs a refresh notification.
        /// </summary>
        private void UpdateDocOnScreen(Document doc)
        {
            var key = new DateTime(doc.ImportDate.Year, doc.ImportDate.Month, doc.ImportDate.Day);
            var group = GroupedItems.FirstOrDefault(d => d.Key == key);
            if (group.Contains(doc))
            {
                group.InvokeChanged();
            }
        }

        /// <summary>
        /// The group is chosen from the old document's import date, and the entry is matched by Id
        /// because newDoc is a different object. newDoc takes the old entry's position, even if its
        /// own import date differs.
        /// </summary>
        private void UpdateDocOnScreen(Document doc, Document newDoc)
        {
            var key = new DateTime(doc.ImportDate.Year, doc.ImportDate.Month, doc.ImportDate.Day);
            var group = GroupedItems.FirstOrDefault(d => d.Key == key);
            var target = group.FirstOrDefault(d => d.Id == doc.Id);

            if (target != null)
            {
                var ind = group.IndexOf(target);
                group.Remove(target);
                group.Insert(ind, newDoc);
                group.InvokeChanged();
            }
        }

        #endregion

    }
}
