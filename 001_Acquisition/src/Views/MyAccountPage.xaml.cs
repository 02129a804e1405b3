using Acquisition.Models;
using Acquisition.ViewModels;
using Ixriren.Api.CashManager.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Views
{
    public partial class MyAccountPage : ContentPage
    {
        private MyAccountViewModel viewModel;
        public MyAccountPage()
        {
            InitializeComponent();
            // The cast relies on InitializeComponent having set BindingContext to a
            // MyAccountViewModel; otherwise it throws or yields null.
            viewModel = (MyAccountViewModel)this.BindingContext;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads account data every time the page appears, not just on first construction.
            viewModel.LoadAccount();
        }

    }
}
