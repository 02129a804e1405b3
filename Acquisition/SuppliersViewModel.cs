/*
 * Shows the suppliers manager's shared list. The filter and search text go into the manager's
 * DataFilter, and Search or the load commands ask the manager to fetch. The manager's OnLoaded and
 * OnLoadingError events then copy its Data into Items or toast an error. Results reach Items only
 * while AddHandlers' subscriptions are in place. The singleton manager keeps them until
 * RemoveHandlers, so AddHandlers first removes them to avoid duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acquisition.Modules.Common;
using Acquisition.Modules.Suppliers;
using Acquisition.Views;
using Acr.UserDialogs;
using Ixriren.Api.CashManager.Suppliers.Models;
using Ixriren.Api.Common.Models;
using Xamarin.Forms;

namespace Acquisition
{
    /// <summary>
    /// Suppliers and customers, searchable and filtered by type. When a document page waits for a
    /// supplier (OnSupplierSelected has a handler), choosing one hands it back; otherwise it opens.
    /// </summary>
    public class SuppliersViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplier.Type of each filter choice after "all".
        /// </summary>
        public const int TypeSupplier = 1;
        /// <summary>
        /// Filter index 1 sends TypeSupplier and index 2 sends TypeCustomer; index 0 sends no type
        /// filter.
        /// </summary>
        public const int TypeCustomer = 2;

        public ObservableRangeCollection<Supplier> Items { get; set; }
        public SuppliersManager Mgr { get; }
        public INavigation Navigation { get; set; }
        public string SearchText { get; set; }
        public List<string> Types { get; set; }

        public ICommand LoadItemsCommand { get; }
        public ICommand LoadMoreItemsCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand SelectCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand FilterImageTappedCommand { get; }

        public event EventHandler<Supplier> OnSupplierSelected;

        int _filterTypeIndex;
        public int FilterTypeIndex
        {
            get { return _filterTypeIndex; }
            set
            {
                // A negative index, which a Picker reports when nothing is selected, is ignored,
                // and so is an unchanged index. Setting the same value again therefore does not
                // search again.
                if (value < 0 || value == _filterTypeIndex)
                    return;

                SetProperty(ref _filterTypeIndex, value);
                Search();
            }
        }

        public SuppliersViewModel()
        {
            Title = Resources.Resources.Suppliers;
            Items = new ObservableRangeCollection<Supplier>();
            Mgr = SuppliersManager.Instance;
            Types = new List<string> { Resources.Resources.AllTypes, Resources.Resources.Suppliers, Resources.Resources.Customers };

            // The manager keeps its list and filter from page to page: show the filter the list has
            // (a type value is its choice's index).
            SearchText = Mgr.DataFilter.Filters.FirstOrDefault(f => f.property == "search")?.value;
            // A missing or non-numeric type leaves the index at 0, all types, while a stored type
            // "2" selects Customers. This writes the field directly, so no search starts and no
            // change is raised.
            int.TryParse(Mgr.DataFilter.Filters.FirstOrDefault(f => f.property == "type")?.value, out _filterTypeIndex);

            LoadItemsCommand = new Command(async () => await LoadItems(true));
            LoadMoreItemsCommand = new Command(async () => await LoadItems(false));
            SearchCommand = new Command(Search);
            SelectCommand = new Command<Supplier>(async (p) => await Select(p));
            DeleteCommand = new Command<Supplier>(async (p) => await Delete(p));
            FilterImageTappedCommand = new Command<Picker>(p => p.Focus());
        }

        async Task LoadItems(bool reload)
        {
            // A load already under way makes both load commands no-ops. Only a full reload shows
            // the busy indicator; loading more does not.
            if (Mgr.IsLoading)
                return;

            IsBusy = reload;
            await Mgr.LoadAsync(reload);
        }

        void Search()
        {
            // The filters are rebuilt from scratch, so blank search text with all types sends no
            // filter at all. IsBusy is cleared by the manager's events.
            Mgr.DataFilter.Filters.Clear();
            if (FilterTypeIndex > 0)
                Mgr.DataFilter.Filters.Add(new FilterProperty { property = "type", value = (FilterTypeIndex == 1 ? TypeSupplier : TypeCustomer).ToString() });
            if (!string.IsNullOrWhiteSpace(SearchText))
                Mgr.DataFilter.Filters.Add(new FilterProperty { property = "search", value = SearchText });

            IsBusy = true;
            Mgr.Search();
        }

        async Task Select(Supplier supplier)
        {
            if (supplier == null)
                return;

            // With a listener, the chosen supplier goes back to the waiting page and this list
            // closes instead of opening the supplier.
            if (OnSupplierSelected != null)
            {
                OnSupplierSelected.Invoke(this, supplier);
                await Navigation.PopAsync();
                return;
            }

            await Navigation.PushAsync(new SupplierPage(new SupplierViewModel(supplier)));
        }

        async Task Delete(Supplier supplier)
        {
            var confirm = await UserDialogs.Instance.ConfirmAsync(
                string.Format(Resources.Resources.InvoicePageConfirmDelete, supplier.Name), null,
                Resources.Resources.Yes, Resources.Resources.Cancel);
            if (!confirm)
                return;

            UserDialogs.Instance.ShowLoading(Resources.Resources.Loading);
            var result = await Mgr.Delete(supplier);
            UserDialogs.Instance.HideLoading();

            // The supplier is removed only when the call succeeds and returns true. It leaves both
            // the manager's list and Items, so the two stay equal for the comparison in
            // AddHandlers.
            if (!result.HaveError && result.Data)
            {
                Mgr.Data.Remove(supplier);
                Items.Remove(supplier);
            }
            else
            {
                UserDialogs.Instance.Alert(Resources.Resources.SupplierPageErrorDelete);
            }
        }

        void Mgr_OnLoaded(object sender, DataListManagerEventArgs<Supplier> e)
        {
            IsBusy = false;
            Items.ReplaceRange(Mgr.Data);
        }

        void Mgr_OnLoadingError(object sender, DataListManagerEventArgs<Supplier> e)
        {
            IsBusy = false;
            UserDialogs.Instance.Toast(Resources.Resources.LoadingError);
        }

        /// <summary>
        /// Also shows what changed in the manager's list while the page was away (a supplier
        /// saved on its own page).
        /// </summary>
        public void AddHandlers()
        {
            RemoveHandlers();
            Mgr.OnLoaded += Mgr_OnLoaded;
            Mgr.OnLoadingError += Mgr_OnLoadingError;

            // SequenceEqual compares item by item in order, so a replaced or inserted supplier
            // makes the lists differ and Items is rebuilt.
            if (!Items.SequenceEqual(Mgr.Data))
                Items.ReplaceRange(Mgr.Data);
        }

        public void RemoveHandlers()
        {
            Mgr.OnLoaded -= Mgr_OnLoaded;
            Mgr.OnLoadingError -= Mgr_OnLoadingError;
        }
    }
}
