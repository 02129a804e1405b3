using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Views
{
	[XamlCompilation(XamlCompilationOptions.Skip)]
	public partial class MyAccountPage : ContentPage
	{
		public MyAccountPage ()
		{
			// Compilation is skipped for this page, so the XAML is parsed at runtime.
			InitializeComponent ();
		}
	}
}
