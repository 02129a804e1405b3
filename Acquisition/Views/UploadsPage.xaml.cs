/*
 * Page that ties its UploadsViewModel's handlers to visibility, adding them on appearing and
 * removing them on disappearing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Views
{
	public partial class UploadsPage : ContentPage
	{
		public UploadsPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Pairs with OnAppearing so the handlers stay registered only while the page is shown.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			(BindingContext as UploadsViewModel).RemoveHandlers();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			(BindingContext as UploadsViewModel).AddHandlers();
		}
	}
}
