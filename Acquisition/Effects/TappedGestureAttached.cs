/*
 * Lets XAML attach a command to any View. Setting the attached Command property on a view adds a
 * tap recognizer to it. Each tap then reads the view's current Command and CommandParameter and
 * runs the command when CanExecute allows.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Acquisition.Effects
{
    /// <summary>
    /// Runs Command with CommandParameter when the view it is attached to is tapped.
    /// </summary>
    public class TappedGestureAttached
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TappedGestureAttached), null, propertyChanged: OnCommandChanged);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TappedGestureAttached), null);

        public static ICommand GetCommand(BindableObject bindable)
        {
            return (ICommand)bindable.GetValue(CommandProperty);
        }

        public static void SetCommand(BindableObject bindable, ICommand value)
        {
            bindable.SetValue(CommandProperty, value);
        }

        public static object GetCommandParameter(BindableObject bindable)
        {
            return bindable.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(BindableObject bindable, object value)
        {
            bindable.SetValue(CommandParameterProperty, value);
        }

        static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as View;
            // A recognizer is added only when Command goes from null to a value, and non-View
            // bindables get none. Switching from one command to another adds no second recognizer.
            // The existing recognizer still runs the new command, because the tap handler reads
            // Command at tap time.
            if (view == null || oldValue != null)
                return;

            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                var command = GetCommand(view);
                var parameter = GetCommandParameter(view);
                if (command != null && command.CanExecute(parameter))
                    command.Execute(parameter);
            };
            view.GestureRecognizers.Add(tap);
        }
    }
}
