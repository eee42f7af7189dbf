/*
 * Attaches a tap gesture to a view and turns each tap into a bindable command call. OnAttachedTo
 * adds the recognizer and subscribes to the host's BindingContextChanged, copying the host's
 * context into the behavior so the Command and CommandParameter bindings resolve against the same
 * view model. OnDetachingFrom unhooks both handlers. A tap runs ExecuteCommand, which picks a
 * parameter and calls Execute only when CanExecute agrees.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Behavior
{
    internal class ViewTappedBehavior: Behavior<View>
    {
        /// <summary>
        /// Held so OnDetachingFrom can unhook its Tapped handler.
        /// </summary>
        public TapGestureRecognizer tapGestureRecognizer { get; private set; }

        public static readonly BindableProperty CommandProperty =
           BindableProperty.Create(
               propertyName: "Command",
               returnType: typeof(ICommand),
               declaringType: typeof(ViewTappedBehavior),
               defaultValue: default(ICommand),
               defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty CommandParameterProperty =
          BindableProperty.Create(
             propertyName: "CommandParameter",
             returnType: typeof(object),
             declaringType: typeof(ViewTappedBehavior),
             defaultValue: default(object),
             defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Registered under the name Converter, which matches the CLR property below, not the field
        /// name.
        /// </summary>
        public static readonly BindableProperty InputConverterProperty =
          BindableProperty.Create(
             propertyName: "Converter",
             returnType: typeof(IValueConverter),
             declaringType: typeof(ViewTappedBehavior),
             defaultValue: default(IValueConverter),
             defaultBindingMode: BindingMode.TwoWay);

        public ICommand Command {
                        get {
                            return (ICommand)GetValue(CommandProperty);
                        }
                        set {
                            SetValue(CommandProperty, value);
                        }
                    }

        public object CommandParameter {
            get {
                return GetValue(CommandParameterProperty);
            }
            set {
                SetValue(CommandParameterProperty, value);
            }
        }

        public IValueConverter Converter {
                                get {
                                    return (IValueConverter) GetValue(InputConverterProperty);
                                }
                                set {
                                    SetValue(InputConverterProperty, value);
                                }
                            }

        protected void ExecuteCommand() {
                                if (Command == null) {
                                    return;
                                }

                                // The converter runs only when CommandParameter is null, and then
                                // it receives null as its input. A non-null parameter is passed
                                // through unconverted. With no parameter and no converter, the
                                // command gets null.
                                var parameter = CommandParameter ?? Converter?.Convert(CommandParameter, typeof(object), null, null);


            
                                if (Command.CanExecute(parameter)) {
                                    Command.Execute(parameter);
                                }
                            }



        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.BindingContextChanged += OnBindingContextChanged;
            // Behaviors do not inherit the host's binding context in Xamarin.Forms, so it is
            // copied at attach time and again on every change.
            BindingContext = bindable.BindingContext;

            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += TapGestureRecognizerOnTapped;
            tapGestureRecognizer = tapRecognizer;
            bindable.GestureRecognizers.Add(tapRecognizer);
        }


        void TapGestureRecognizerOnTapped(object sender, EventArgs eventArgs)
        {
            ExecuteCommand();
        }
        protected override void OnDetachingFrom(View bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            tapGestureRecognizer.Tapped -= TapGestureRecognizerOnTapped;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            // The sender is the host view, since only that view's event is subscribed.
            BindingContext = ((BindableObject)sender).BindingContext;
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

        }

    }
}
