using System;
using Acquisition.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using Ixriren.Api.CashManager.MultiDossier.Models;
using Acquisition.Modules.Common;
using Acquisition.Effects;

namespace Acquisition.Views
{
	/// <summary>
	/// MultiDossierListPage
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MultiDossierListPage : ContentPage
	{
		MultiDossierViewModel viewModel;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Acquisition.Views.MultiDossierListPage"/> class.
		/// </summary>
		public MultiDossierListPage()
		{
			InitializeComponent();
			viewModel = (MultiDossierViewModel)BindingContext;
			viewModel.Navigation = Navigation;

		}

		/// <summary>
		/// Raises the appearing event.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			viewModel = (MultiDossierViewModel)BindingContext;
			// Returning to the page keeps the already loaded list.
			if (viewModel.Mgr.Data.Count == 0)
			{
				viewModel.LoadItemsCommand.Execute(null);
			}
			viewModel.AddHandlers();
		}

		/// <summary>
		/// Handle_s the item selected.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing the selection lets the same row be tapped again; opening is done by
			// SelectCommand.
			ItemsListView.SelectedItem = null;
		}

		/// <summary>
		/// Raises the item appearing event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		protected void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			var items = viewModel.Mgr.Data;
			if (viewModel.IsBusy || items.Count < 4)
				return;

			// Loading more starts when the fourth-from-last entry appears, so the next page
			// arrives before the end is reached; with 20 entries that is index 16.
			if (e.Item == items[items.Count - 4])
			{
				viewModel.LoadMoreItemsCommand.Execute(null);
			}
			SearchBar.Unfocus();
		}


		private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
		{
			// A blank box reruns the search without waiting for the search key.
			if (String.IsNullOrWhiteSpace(e.NewTextValue))
			{
				viewModel.SearchCommand.Execute(null);
				SearchBar.Unfocus();
			}
		}

		/// <summary>
		/// Raises the disappearing event.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			viewModel.RemoveHandlers();
		}

		/// <summary>
		/// Raises the back button pressed event.
		/// </summary>
		/// <returns><c>true</c>, if back button pressed was oned, <c>false</c> otherwise.</returns>
		protected override bool OnBackButtonPressed()
		{
			// Returning true consumes the hardware back press, so this page cannot be left that
			// way.
			return true;
		}

	}
}
