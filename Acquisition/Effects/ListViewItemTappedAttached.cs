/*
 * Lets a ListView run an ICommand when an item is tapped, through an attached property named
 * "Command". Setting the property on a ListView hooks ItemTapped. Each tap then executes the
 * command with the tapped item as parameter, but only if CanExecute allows it.
 */
using Xamarin.Forms;
using System.Windows.Input;

namespace Acquisition.Effects
{
    public class ListViewItemTappedAttached
    {
        public static readonly BindableProperty CommandProperty =
          BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(ListView), null, BindingMode.OneWay, null, OnItemTappedChanged);

        public static ICommand GetCommand(BindableObject bindable)
        {
            return (ICommand)bindable.GetValue(CommandProperty);
        }

        public static void SetCommand(BindableObject bindable, ICommand value)
        {
            bindable.SetValue(CommandProperty, value);
        }

        /// <summary>
        /// These read and write the same CommandProperty as GetCommand/SetCommand, so both accessor
        /// pairs address one value.
        /// </summary>
        public static ICommand GetItemTapped(BindableObject bindable)
        {
            return (ICommand)bindable.GetValue(CommandProperty);
        }

        public static void SetItemTapped(BindableObject bindable, ICommand value)
        {
            bindable.SetValue(CommandProperty, value);
        }

        public static void OnItemTappedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var listView = bindable as ListView;
            if (listView == null)
                return;

            // Detaching before attaching keeps a single subscription when one command replaces
            // another. Setting null only detaches.
            if (oldValue != null)
                listView.ItemTapped -= OnItemTapped;

            if (newValue != null)
                listView.ItemTapped += OnItemTapped;
        }

        static void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The command is looked up at tap time, so later rebinding takes effect without
            // subscribing again.
            var cmd = GetItemTapped(sender as ListView);
            if (cmd != null && cmd.CanExecute(e.Item))
                cmd.Execute(e.Item);
        }

    }
}
