/*
 * Lists the user's company files from the shared MultiDossierManager. Items starts from whatever
 * the manager already holds, and the load and search commands ask the manager to fetch. The
 * manager's events, hooked by AddHandlers, copy the results into Items. Choosing a file stores it
 * in Settings and opens its login page.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acquisition.Modules.Common;
using Acquisition.Modules.MultiDossier;
using Acquisition.Views;
using Acr.UserDialogs;
using Ixriren.Api.CashManager.MultiDossier.Models;
using Ixriren.Api.Common.Models;
using Xamarin.Forms;

namespace Acquisition.ViewModels
{
    /// <summary>
    /// The signed-in user's company files; choosing one opens it.
    /// </summary>
    public class MultiDossierViewModel : BaseViewModel
    {
        public ObservableRangeCollection<MultiDossiers> Items { get; set; }
        public MultiDossierManager Mgr { get; }
        public INavigation Navigation { get; set; }
        public string SearchText { get; set; }

        public ICommand LoadItemsCommand { get; }
        public ICommand LoadMoreItemsCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand SelectCommand { get; }

        public MultiDossierViewModel()
        {
            Title = Resources.Resources.MDTitle;
            Items = new ObservableRangeCollection<MultiDossiers>();
            Mgr = MultiDossierManager.Instance;
            if (Mgr.Data.Count > 0)
                Items.AddRange(Mgr.Data);

            LoadItemsCommand = new Command(async () => await LoadItems(true));
            LoadMoreItemsCommand = new Command(async () => await LoadItems(false));
            SearchCommand = new Command(Search);
            SelectCommand = new Command<MultiDossiers>(async (p) => await Select(p));
        }

        async Task LoadItems(bool reload)
        {
            if (Mgr.IsLoading)
                return;

            // Only a full reload shows the busy indicator, and a running load makes both load
            // commands no-ops.
            IsBusy = reload;
            await Mgr.LoadAsync(reload);
        }

        void Search()
        {
            // Filters are rebuilt each time, so blank or whitespace text searches with no filter.
            Mgr.DataFilter.Filters.Clear();
            if (!string.IsNullOrWhiteSpace(SearchText))
                Mgr.DataFilter.Filters.Add(new FilterProperty { property = "search", value = SearchText });

            IsBusy = true;
            Mgr.Search();
        }

        async Task Select(MultiDossiers dossier)
        {
            if (dossier == null)
                return;

            Settings.Dossier = dossier.Name;
            // The flag comes from the list's Total, not from the count loaded so far. With 25
            // files and 10 loaded it is still true, and a single file sets it false.
            Settings.MultiDossier = Mgr.DataList.Total > 1;

            await Navigation.PushAsync(new MultiDossierLoginPage(dossier));
        }

        void Mgr_OnLoaded(object sender, DataListManagerEventArgs<MultiDossiers> e)
        {
            IsBusy = false;
            Items.ReplaceRange(Mgr.Data);
        }

        void Mgr_OnLoadingError(object sender, DataListManagerEventArgs<MultiDossiers> e)
        {
            IsBusy = false;
            UserDialogs.Instance.Toast(Resources.Resources.LoadingError);
        }

        public void AddHandlers()
        {
            // Removing first keeps a second call from subscribing twice to the singleton manager.
            // Unlike the suppliers list, Items is not resynced here.
            RemoveHandlers();
            Mgr.OnLoaded += Mgr_OnLoaded;
            Mgr.OnLoadingError += Mgr_OnLoadingError;
        }

        public void RemoveHandlers()
        {
            Mgr.OnLoaded -= Mgr_OnLoaded;
            Mgr.OnLoadingError -= Mgr_OnLoadingError;
        }
    }
}
