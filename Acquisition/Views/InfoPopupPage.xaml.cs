/*
 * Code-behind for a popup page from the Rg.Plugins.Popup library; its content comes from the
 * paired XAML file.
 */
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Acquisition.Resources;

namespace Acquisition.Views
{		
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InfoPopupPage : PopupPage
	{
        public InfoPopupPage()
        {
            // Loads the controls declared in the paired XAML, which is compiled at build time as
            // the class attribute requests.
            InitializeComponent();
        }

    }

}
