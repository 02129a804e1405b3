/*
 * Code-behind for a list page: it takes its view model from the XAML binding context, loads items
 * on first appearance, loads more as the list nears its end, and reruns the search when the search
 * text is cleared. View model handlers are added in OnAppearing and removed in OnDisappearing, so
 * those two overrides must stay paired.
 */
using Acquisition.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuppliersPage : ContentPage
	{
        private SuppliersViewModel viewModel;


        public SuppliersPage ()
		{
			InitializeComponent();

            // The cast relies on the XAML having set BindingContext, so it must follow
            // InitializeComponent.
            viewModel = (SuppliersViewModel)BindingContext;
            viewModel.Navigation = Navigation;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel = (SuppliersViewModel)BindingContext;

            // Loading only when the list is empty keeps rows already loaded when the page
            // reappears.
            if (viewModel.Mgr.Data.Count == 0)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
            viewModel.AddHandlers();
        }


        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again.
            ItemsListView.SelectedItem = null;
        }


        protected void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var data = viewModel.Mgr.Data;
            if (viewModel.IsBusy || data.Count < 4)
            {
                return;
            }

            // With 20 rows, row index 16 appearing starts the next page load before the user
            // reaches the end.
            if (e.Item == data[data.Count - 4])
            {
                viewModel.LoadMoreItemsCommand.Execute(null);
            }
            SearchBar.Unfocus();

        }

        void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                viewModel.SearchCommand.Execute(null);
                SearchBar.Unfocus();
            }
        }

        // event handlers
        private async void AddSupplier_OnClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SupplierPage(new SupplierViewModel(null)));
        }



        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            viewModel.RemoveHandlers();
        }




    }

}
