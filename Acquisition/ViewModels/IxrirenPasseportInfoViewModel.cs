using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Acquisition.ViewModels
{
    /// <summary>
    /// The login page's note on the web passport; OK closes it.
    /// </summary>
    public class IxrirenPasseportInfoViewModel : BaseViewModel
    {
        public ICommand CloseCommand { get; }

        public IxrirenPasseportInfoViewModel()
        {
            CloseCommand = new Command(async () => await PopupNavigation.Instance.PopAsync());
        }
    }
}
