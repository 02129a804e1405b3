using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Views
{
    /// <summary>
    /// The menu beside the detail page; MainViewModel puts the dashboard in the detail each time
    /// the page appears.
    /// </summary>
    [Obsolete]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        public MainPage()
        {
            InitializeComponent();
            Appearing += (sender, e) => ((MainViewModel)BindingContext).AppearingCommand.Execute(null);
        }
    }
}
