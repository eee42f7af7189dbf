/*
 * Exposes the data for a tappable icon as bindable properties: a book status, a progress value
 * with its circle and progress colors, and a command. All of them are stored through
 * GetValue/SetValue, so XAML bindings can drive them. The control draws nothing itself and keeps
 * no fields of its own, and ProgressBarWidth is a fixed 2. A tap reaches listeners through the
 * Tapped event, which some caller must raise by calling InvokeTapped.
 */
using System;
using System.Windows.Input;

using Mivovan.Core.Models;

using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class ActionIcon : ContentView
    {
        /// <summary>
        /// State, Progress and both colors bind TwoWay by default, so a change made on the control
        /// flows back into a bound view model; Command binds OneWay.
        /// </summary>
        public static readonly BindableProperty StateProperty = BindableProperty.Create(
           propertyName: nameof(StateProperty),
           returnType: typeof(BookStatus),
           declaringType: typeof(ActionIcon),
           defaultValue: new BookStatus(),
           defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(
            propertyName: nameof(ProgressProperty),
            returnType: typeof(double),
            declaringType: typeof(ActionIcon),
            defaultValue: 0d,
            defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty CircleColorProperty = BindableProperty.Create(
            propertyName: nameof(CircleColorProperty),
            returnType: typeof(Color),
            declaringType: typeof(ActionIcon),
            defaultValue: Color.White,
            defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(
            propertyName: nameof(ProgressColorProperty),
            returnType: typeof(Color),
            declaringType: typeof(ActionIcon),
            defaultValue: Color.FromHex("#008db7"),
            defaultBindingMode: BindingMode.TwoWay);

        public static BindableProperty CommandProperty = BindableProperty.Create(
           propertyName: nameof(Command),
           returnType: typeof(ICommand),
           declaringType: typeof(ActionIcon),
           defaultValue: default(ICommand),
           defaultBindingMode: BindingMode.OneWay);

        public event EventHandler Tapped;

        public double ProgressBarWidth => 2;

        public BookStatus State
        {
            get => (BookStatus)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public Color CircleColor
        {
            get => (Color)GetValue(CircleColorProperty);
            set => SetValue(CircleColorProperty, value);
        }

        public Color ProgressColor
        {
            get => (Color)GetValue(ProgressColorProperty);
            set => SetValue(ProgressColorProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Raises Tapped with the given sender and null event data, and does nothing when no
        /// handler is attached. The item argument is not passed on, so handlers must read any state
        /// from the sender. Command is not executed here.
        /// </summary>
        public void InvokeTapped(object sender, object item)
        {
            if (Tapped != null)
                Tapped(sender, null);
        }

        public ActionIcon()
        {

        }
    }
}
