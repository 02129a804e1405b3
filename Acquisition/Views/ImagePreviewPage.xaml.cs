/*
 * Hosts the compiled XAML image preview layout, optionally binding it to a caller-supplied
 * ImagePreviewViewModel.
 */
using Acquisition.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagePreviewPage : ContentPage
    {
        /// <summary>
        /// Leaves BindingContext unassigned here, unlike the view-model overload below.
        /// </summary>
        public ImagePreviewPage()
        {
            InitializeComponent();
        }

        public ImagePreviewPage(ImagePreviewViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
        }
    }
}
