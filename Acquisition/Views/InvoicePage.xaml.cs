using System.Linq;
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
            // AddVat adds to the same Vats list and announces Item: a copy of the list makes the
            // lines redraw, while their entries still edit the document's Vat objects.
            viewModel.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(viewModel.Item)) BindableLayout.SetItemsSource(VatLines, viewModel.Item?.Vats?.ToList()); };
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
