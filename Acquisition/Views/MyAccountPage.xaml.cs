/*
 * Account page that takes its view model from the binding context and has it load the account
 * whenever the page appears.
 */
using System.Linq;
using Acquisition.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class MyAccountPage : ContentPage
    {
        private MyAccountViewModel viewModel;
        public MyAccountPage()
        {
            InitializeComponent();
            // Read after InitializeComponent, which applies the page's markup.
            viewModel = (MyAccountViewModel)this.BindingContext;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not just the first.
            viewModel.LoadAccount();
        }

    }
}
