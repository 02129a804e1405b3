/*
 * Binds the page to a ZoomImageViewModel passed in by the caller; unlike SupplierPage, it hands
 * over no Navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZoomImagePage : ContentPage
    {
        public ZoomImagePage(ZoomImageViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }
    }
}
