using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Views
{
    /// <summary>
    /// Shows who is signed in and which company file is open.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
            EmailLabel.Text = Settings.UserEmail;
            DossierLabel.Text = Settings.Dossier;
        }
    }
}
