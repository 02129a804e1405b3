using System.Collections.Generic;
using System.Collections.Specialized;

namespace Acquisition.Pages.Helpers
{
    /// <summary>
    /// A list group with its key; InvokeChanged tells the list to redraw the group's rows.
    /// </summary>
    public class Grouping<TKey, TItem> : MvvmHelpers.Grouping<TKey, TItem>
    {
        public Grouping(TKey key, IEnumerable<TItem> items) : base(key, items)
        {
        }

        public void InvokeChanged()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
