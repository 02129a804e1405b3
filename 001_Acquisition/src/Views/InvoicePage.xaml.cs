using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvoicePage : ContentPage
    {
        readonly InvoiceViewModel viewModel;
        bool loaded;

        public InvoicePage(InvoiceViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = this.viewModel = viewModel;
            viewModel.Navigation = Navigation;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Coming back from the supplier choice keeps the edits: the document loads once.
            viewModel.IsLeavingForSelection = false;
            if (!loaded)
            {
                loaded = true;
                viewModel.Load();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            viewModel.ConfirmSaveDiscardChanges();
        }
    }
}
