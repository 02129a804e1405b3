using System.Windows.Input;
using Acquisition.Views;
using Ixriren.Common.Singleton;
using Xamarin.Forms;

namespace Acquisition
{
    /// <summary>
    /// Shows the help site; the home button goes back to the dashboard.
    /// </summary>
    public class HelpViewModel : BaseViewModel
    {
        public string Url { get; set; }
        public ICommand HomeCommand { get; }

        public HelpViewModel()
        {
            Url = ApplicationParameters.BaseCashManagerHelpUrl;
            HomeCommand = new Command(GoHome);
        }

        void GoHome()
        {
            var masterdetail = App.MasterDetailPage;
            masterdetail.Detail = new NavigationPage(new HomePage());
            masterdetail.IsPresented = false;
        }
    }
}
