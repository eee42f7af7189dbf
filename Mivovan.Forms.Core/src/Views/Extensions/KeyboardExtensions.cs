/*
 * Adds attached properties that let an Entry run a bound command, with a bound parameter, when its
 * Completed event fires; the static handler reads both values at completion time.
 */
using System;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Extensions
{
    public class KeyboardExtensions
    {
        public static readonly BindableProperty OnCompletedCommandProperty =
            BindableProperty.Create("OnCompletedCommand",
                typeof(System.Windows.Input.ICommand),
                typeof(Entry),
                null,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnCompletedCommandPropertyChanged);

        public static readonly BindableProperty OnCompletedCommandParameterProperty =
            BindableProperty.Create("OnCompletedCommandParameter",
                typeof(object),
                typeof(Entry),
                null,
                defaultBindingMode: BindingMode.OneWay);


        private static void OnCompletedCommandPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var entry = bindable as Entry;
            if (entry == null)
            {
                return;
            }

            // Removing the handler first keeps one handler per Entry however often the command
            // changes, so one completion never runs the command twice.
            entry.Completed -= Entry_Completed;
            entry.Completed += Entry_Completed;
        }

        private static void Entry_Completed(object sender, EventArgs e)
        {
            // The values are read fresh here, so later changes apply; a command reset to null
            // leaves the handler attached but idle.
            var command = (System.Windows.Input.ICommand)((Entry)sender).GetValue(OnCompletedCommandProperty);
            var parameter = ((Entry)sender).GetValue(OnCompletedCommandParameterProperty);
            if (command == null)
            {
                return;
            }

            command.Execute(parameter);

        }
    }
}
