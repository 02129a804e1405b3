/*
 * Popup page whose content comes entirely from its compiled XAML, with no behavior added in code.
 */
using Acquisition.ViewModels;
using Rg.Plugins.Popup.Animations.Base;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IxrirenPasseportInfoPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public IxrirenPasseportInfoPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
