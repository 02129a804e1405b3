/*
 * Backs the side menu of App.MasterDetailPage. Most commands replace the detail with a new page
 * wrapped in a NavigationPage, then close the menu by clearing IsPresented. The info command opens
 * a popup, the camera and import commands hand off to App, and sign-out asks for confirmation
 * before calling App.LogOut. The multi-company settings are read from Settings: once at
 * construction for the displayed name and visibility, and again on each tap of the company list
 * command.
 */
using System;
using System.Windows.Input;
using Acquisition.Modules.Documents;
using Acquisition.Views;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Acquisition
{
    public class MenuViewModel : BaseViewModel
    {
        #region Attributs

        public string UrlToLogout { get; set; }

        /// <summary>
        /// Copied from Settings once, at construction; later changes to Settings are not reflected
        /// here.
        /// </summary>
        public string Dossier { get; set; }

        #region Commands

        public ICommand SignOutCommand { get; }
        public ICommand SalesInvoicesCommand { get; }
        public ICommand PurchasesInvoicesCommand { get; }
        public ICommand SuppliersCommand { get; }
        public ICommand DashboardCommand { get; }
        public ICommand SettingsCommand { get; }
        public ICommand MyAccountCommand { get; }
        public ICommand CameraCommand { get; }
        public ICommand ImportCommand { get; }
        public ICommand UploadsCommand { get; }
        public ICommand HelpCommand { get; }
        public ICommand MultiDossierCommand { get; }
        public ICommand InfoCommand { get; }
        public bool DossierVisible { get; set; }


        #endregion

        #endregion

        #region Constructeur

        public MenuViewModel()
        {
            Dossier = Settings.Dossier;
            // Visibility follows the multi-company setting as it was when the menu was built.
            IsVisible = Settings.MultiDossier;
            // Handlers that take an object receive the command parameter but ignore it.
            // ShowPurchases, ShowSales and ShowUploads take none and are static, since they only
            // use App.
            SignOutCommand = new Command(SignOut);
            SalesInvoicesCommand = new Command(ShowSales);
            PurchasesInvoicesCommand = new Command(ShowPurchases);
            SuppliersCommand = new Command(ShowSuppliers);
            DashboardCommand = new Command(ShowDashboard);
            SettingsCommand = new Command(ShowSettings);
            MyAccountCommand = new Command(ShowMyAccount);
            CameraCommand = new Command(StartCamera);
            ImportCommand = new Command(ImportPhoto);
            UploadsCommand = new Command(ShowUploads);
            HelpCommand = new Command(ShowHelp);
            MultiDossierCommand = new Command(ShowMultiDossier);
            InfoCommand = new Command(ShowInfo);
        }


        #endregion

        #region Methods

        /// <summary>
        /// The popup is pushed with animation, and the menu closes only after that push completes.
        /// </summary>
        async void ShowInfo(object obj)
        {
            await PopupNavigation.Instance.PushAsync(new InfoPopupPage(),true);
            var masterdetail = App.MasterDetailPage;
            masterdetail.IsPresented = false;
        }

        void ShowHelp(object obj)
        {
            var masterdetail = App.MasterDetailPage;
            masterdetail.Detail = new NavigationPage(new HelpPage());
            masterdetail.IsPresented = false;
        }

        /// <summary>
        /// The menu closes before App starts the photo import, so the menu is not left open behind
        /// it.
        /// </summary>
        void ImportPhoto(object obj)
        {
            var masterdetail = App.MasterDetailPage;
            masterdetail.IsPresented = false;

            App.ImportPhoto();
        }

        void StartCamera(object obj)
        {
            var masterdetail = App.MasterDetailPage;
            masterdetail.IsPresented = false;

            App.CapturePhoto();
        }
        void ShowDashboard(object obj)
        {
            var mds = App.MasterDetailPage;

            mds.Detail = new NavigationPage(new HomePage());

            mds.IsPresented = false;
        }

        void ShowSuppliers(object obj)
        {
            var mds = App.MasterDetailPage;
            mds.Detail = new NavigationPage(new SuppliersPage());
            mds.IsPresented = false;
        }

        /// <summary>
        /// Checks Settings.MultiDossier again at tap time; when it is off, the tap does nothing and
        /// the menu stays open.
        /// </summary>
        void ShowMultiDossier(object obj)
        {
            if (Settings.MultiDossier)
            {
                var masterdetail = App.MasterDetailPage;
                masterdetail.Detail = new NavigationPage(new MultiDossierListPage());

                masterdetail.IsPresented = false;
            }
        }

        public static void ShowPurchases()
        {
            var masterdetail = App.MasterDetailPage;
            // Sales and purchases share InvoicesPage; only the document manager passed in differs.
            masterdetail.Detail = new NavigationPage(new InvoicesPage(Modules.Documents.PurchasesDocumentManager.Instance));

            masterdetail.IsPresented = false;
        }

        void ShowSettings(object obj)
        {
            var masterdetail = App.MasterDetailPage;
            masterdetail.Detail = new NavigationPage(new SettingsPage());

            masterdetail.IsPresented = false;
        }

        void ShowMyAccount(object obj)
        {
            var masterdetail = App.MasterDetailPage;
            masterdetail.Detail = new NavigationPage(new MyAccountPage());
            masterdetail.IsPresented = false;
        }

        public static void ShowSales()
        {
            var masterdetail = App.MasterDetailPage;
            masterdetail.Detail = new NavigationPage(new InvoicesPage(Modules.Documents.SalesDocumentManager.Instance));

            masterdetail.IsPresented = false;
        }

        /// <summary>
        /// Closes the menu before asking. The dialog has no title, and choosing Cancel leaves the
        /// user signed in with nothing changed.
        /// </summary>
        async void SignOut()
        {
            var masterdetail = App.MasterDetailPage;
            masterdetail.IsPresented = false;

            var message = Resources.Resources.ConfirmDisconnect;
            var isYes = await UserDialogs.Instance.ConfirmAsync(message,null, Resources.Resources.Yes, Resources.Resources.Cancel);

            if (!isYes)
                return;

            App.LogOut();
        }


        public static void ShowUploads()
        {
            var masterdetail = App.MasterDetailPage;
            masterdetail.Detail = new NavigationPage(new UploadsPage());
            masterdetail.IsPresented = false;
        }



        #endregion

    }
}
