/*
 * Binds the page to a SupplierViewModel passed in by the caller and gives that view model this
 * page's Navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupplierPage : ContentPage
    {
        public SupplierPage(SupplierViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            viewModel.Navigation = Navigation;
        }
    }
}
