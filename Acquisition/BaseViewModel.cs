namespace Acquisition
{
    /// <summary>
    /// MvvmHelpers' view model (Title, IsBusy) with the visibility flag the views bind.
    /// </summary>
    public class BaseViewModel : MvvmHelpers.BaseViewModel
    {
        bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }
    }

    /// <summary>
    /// MvvmHelpers' range collection under the app's namespace, beside the app's own Grouping.
    /// </summary>
    public class ObservableRangeCollection<T> : MvvmHelpers.ObservableRangeCollection<T>
    {
        public ObservableRangeCollection() : base()
        {
        }

        public ObservableRangeCollection(System.Collections.Generic.IEnumerable<T> collection) : base(collection)
        {
        }
    }
}
