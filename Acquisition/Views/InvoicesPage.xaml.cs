/*
 * Code-behind for a list page of documents, driven by an InvoicesViewModel that wraps a documents
 * manager. Selecting a document whose DocStatus is -1 or at most 2 shows an alert instead of
 * opening it; otherwise it pushes an InvoicePage that shares the manager and grouped items. The
 * page loads data on first appearance and loads more as the list nears its end. It adds view-model
 * handlers on appearing and removes them on disappearing.
 */
using System;

using Xamarin.Forms;

using Acquisition.Modules.Documents;
using Ixriren.Api.CashManager.Documents.Models;
using Acr.UserDialogs;
using Acquisition.Modules.Common;

namespace Acquisition.Views
{
    public partial class InvoicesPage : ContentPage
    {
        /// <summary>
        /// Built once per page by a constructor and used by every handler afterwards.
        /// </summary>
        InvoicesViewModel viewModel;

        public InvoicesPage()
        {
            InitializeComponent();


            // With no manager given, the page falls back to the PurchasesDocumentManager
            // singleton.
            BindingContext = viewModel = new InvoicesViewModel(PurchasesDocumentManager.Instance);
        }

        public InvoicesPage(DocumentsManager mgr)
        {
            InitializeComponent();

            BindingContext = viewModel = new InvoicesViewModel(mgr);
        }

        /// <summary>
        /// Runs the same status checks as OnItemSelected but never navigates.
        /// </summary>
        void OnItemTapped(object sender, ItemTappedEventArgs args)
        {
            var item = args.Item as Document;

            if (item == null)
                return;

            // Clearing the selection lets the same row be chosen again; the ItemSelected event it
            // fires carries a null item and stops at the null check.
            ItemsListView.SelectedItem = null;

            // Status -1 gets an alert with the original name and import date.
            if (item.DocStatus == -1)
            {
                String failedMessage = Acquisition.Resources.Resources.OCRFailed + System.Environment.NewLine + "__________________" + System.Environment.NewLine;
                failedMessage += System.Environment.NewLine + Acquisition.Resources.Resources.OriginalName + ": " + item.OriginalName;
                failedMessage += System.Environment.NewLine + System.Environment.NewLine + Acquisition.Resources.Resources.DateOfImport + ": " + item.ImportDate.ToString();

                UserDialogs.Instance.Alert(failedMessage);
                return;
            }

            if (item.DocStatus <= 2)
            {
                UserDialogs.Instance.Alert(Acquisition.Resources.Resources.RecognitionInProgress);
                return;
            }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Document;
            
            if (item == null)
                return;

            ItemsListView.SelectedItem = null;

            if (item.DocStatus == -1)
            {
                String failedMessage = Acquisition.Resources.Resources.OCRFailed + System.Environment.NewLine + "__________________" + System.Environment.NewLine;
                failedMessage += System.Environment.NewLine + Acquisition.Resources.Resources.OriginalName + ": " + item.OriginalName;
                failedMessage += System.Environment.NewLine + System.Environment.NewLine + Acquisition.Resources.Resources.DateOfImport + ": " + item.ImportDate.ToString();

                UserDialogs.Instance.Alert(failedMessage);
                return;
            }

            if (item.DocStatus <= 2)
            {
                UserDialogs.Instance.Alert(Acquisition.Resources.Resources.RecognitionInProgress);
                return;
            }

            // Status values above 2 reach this point; the detail view model gets the page's
            // manager and grouped collection.
            await Navigation.PushAsync(new InvoicePage(new InvoiceViewModel(item, viewModel.DocMgr, viewModel.GroupedItems)));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads only when the list is empty, so returning from a detail page keeps the current
            // items.
            if (viewModel.GroupedItems.Count == 0)
                viewModel.LoadItemsCommand.Execute(null);

            viewModel.AddHandlers();
        }

        protected void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var items = viewModel.DocMgr.Data;

            // The IsBusy check avoids overlapping loads, and fewer than 4 items would make the
            // index below negative.
            if (viewModel.IsBusy || items.Count < 4)
                return;

            // With 20 loaded items, showing items[16] triggers the next page.
            if (e.Item == items[items.Count - 4])
            {
                viewModel.LoadMoreItemsCommand.Execute(null);
            }

            SearchBar.Unfocus();
        }

        void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Emptying the search box runs SearchCommand again with no argument.
            if (String.IsNullOrWhiteSpace(e.NewTextValue))
            {
                viewModel.SearchCommand.Execute(null);
                SearchBar.Unfocus(); 
            }
        }

   protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Pairs with AddHandlers in OnAppearing.
            viewModel.RemoveHandlers();
        }

    }

}
