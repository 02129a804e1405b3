using System;
using System.Windows.Input;
using Ixriren.Common.Singleton;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Acquisition
{
    /// <summary>
    /// The about popup: version, year, a link to the help and training site, and OK.
    /// </summary>
    public class InfoPopupViewModel : BaseViewModel
    {
        public string Version { get; set; }
        public int Year { get; set; }
        public ICommand FormationCommand { get; }
        public ICommand CloseCommand { get; }

        public InfoPopupViewModel()
        {
            Version = AppInfo.VersionString;
            Year = DateTime.Now.Year;
            FormationCommand = new Command(async () => await Browser.OpenAsync(ApplicationParameters.BaseCashManagerHelpUrl, BrowserLaunchMode.SystemPreferred));
            CloseCommand = new Command(async () => await PopupNavigation.Instance.PopAsync());
        }
    }
}
