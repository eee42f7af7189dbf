/*
 * A tappable content view that shows one of two supplied views, depending on whether it is enabled
 * and whether its bound command can execute, and that turns platform touches into clicks. The
 * constructor resolves the event bus, logger and thread service from the Autofac container. It
 * then wires gesture recognizers or a TouchEffect depending on the platform. Every click path ends
 * in OnClick, which checks the enabled state and runs the command. Changes to IsEnabled, Command,
 * the command's CanExecute or either content view all go through UpdateIsEnabled, which swaps
 * Content on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Autofac;

using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Forms.Core.Extensions.Effects;
using Mivovan.Forms.Core.Resources.StyleResources;
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;

using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class FlatButton : ContentView, IDisposable
    {
        /// <summary>
        /// Raised last in OnClick, after the command has executed, and only when the enabled and
        /// CanExecute checks pass.
        /// </summary>
        public event EventHandler Click;

        /// <summary>
        /// Resolved once per instance in the constructor and visible to subclasses; Dispose clears
        /// the thread service and event bus but keeps the logger.
        /// </summary>
        protected IThreadService _threadService;
        protected IEventBusManager _eventManager;
        protected ILogger _logger;

        /// <summary>
        /// Kept in a field so Dispose can unsubscribe its three events and remove it from Effects.
        /// </summary>
        private TouchEffect _touchEffect;
        /// <summary>
        /// Set at the end of Dispose(bool), so calling Dispose again does nothing.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Static fields, so all buttons share one property identity.
        /// </summary>
        public static BindableProperty DisabledContentProperty = BindableProperty.Create(
            propertyName: "DisabledContent",
            returnType: typeof(View),
            declaringType: typeof(FlatButton),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: EnabledContentPropertyChanged,
            propertyChanging: null,
            coerceValue: null,
            defaultValueCreator: null
        );

        /// <summary>
        /// View shown while the button is enabled and its command, if any, can execute; it shares
        /// the refresh callback with DisabledContent.
        /// </summary>
        public static BindableProperty EnabledContentProperty = BindableProperty.Create(
            propertyName: "EnabledContent",
            returnType: typeof(View),
            declaringType: typeof(FlatButton),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: EnabledContentPropertyChanged,
            propertyChanging: null,
            coerceValue: null,
            defaultValueCreator: null
        );

        public FlatButton()
        {
            // All three services come from the application-wide Autofac container, so that
            // container must be built before any FlatButton is created.
            _eventManager = DIContainer.AppContainer.Container.Resolve<IEventBusManager>();
            _logger = DIContainer.AppContainer.Container.Resolve<ILogger>();
            _threadService = DIContainer.AppContainer.Container.Resolve<IThreadService>();

            _touchEffect = new TouchEffect();

            _touchEffect.TouchUpEvent += TouchEffect_TouchUpEvent;
            _touchEffect.TouchDownEvent += TouchEffect_TouchDownEvent;
            _touchEffect.MoveEvent += TouchEffect_MoveEvent;

            // On WPF and GTK a gesture recognizer raises the click, and the touch effect attached
            // further down only drives the press animation.
            if (Device.RuntimePlatform == "WPF")
            {
                TapGestureRecognizer gesture = new TapGestureRecognizer();
                gesture.Tapped += (s, e) =>
                {
                    OnClick();
                };

                GestureRecognizers.Add(gesture);
            }

            if (Device.RuntimePlatform == "GTK")
            {
                // GTK buttons also get a fixed background color at construction.
                BackgroundColor = Color.FromHex("#983398");
                ClickGestureRecognizer gesture = new ClickGestureRecognizer();
                gesture.Clicked += (s, e) =>
                {
                    OnClick();
                };

                GestureRecognizers.Add(gesture);
            }

            // Android takes clicks from a tap recognizer alone; other platforms add the touch
            // effect, whose TouchUp raises OnClick except on WPF and GTK.
            if (Device.RuntimePlatform == "Android")
            {
                TapGestureRecognizer gesture = new TapGestureRecognizer();
                gesture.Tapped += (s, e) =>
                {
                    OnClick();
                };

                this.GestureRecognizers.Add(gesture);
            }
            else
            {
                Effects.Add(_touchEffect);
            }

            // IsEnabled has no bindable callback in this class, so this handler is what refreshes
            // the shown content when it changes.
            PropertyChanged += OnPropertyChanged;
        }

        void FlatButton_Click(object sender, EventArgs e)
        {
            OnClick();
        }

        /// <summary>
        /// Only IsEnabled changes are acted on; every other property change is ignored.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(IsEnabledProperty.PropertyName))
            {
                UpdateIsEnabled();
            }
        }

        /// <summary>
        /// When the reported point leaves the rectangle from (X, Y) to (X + Width, Y + Height), the
        /// press scale is reset to 1. For example, with X = 10 and Width = 100 the range is 10 to
        /// 110, so a point at X = 120 restores the scale. Nothing happens when the sender is not a
        /// FlatButton.
        /// </summary>
        private void TouchEffect_MoveEvent(object sender, Point e)
        {
            FlatButton flatButton = sender as FlatButton;
            if (flatButton == null)
                return;

            double sumX = flatButton.X + flatButton.Width;
            double sumY = flatButton.Y + flatButton.Height;
            if (e.X < flatButton.X || e.X > sumX ||
                 e.Y < flatButton.Y || e.Y > sumY)
            {
                try
                {
                    this.ScaleTo(1, 100);
                }
                catch (Exception ex)
                {
                    _logger.Debug(ex);
                }
            }
        }

        /// <summary>
        /// Shrinks the button to 90% over 100 ms as press feedback, but not while disabled;
        /// exceptions thrown when starting the animation are only logged at debug level.
        /// </summary>
        private void TouchEffect_TouchDownEvent(object sender, Point e)
        {
            if (!IsEnabled)
                return;

            try
            {
                this.ScaleTo(0.9f, 100);
            }
            catch (Exception ex)
            {
                _logger.Debug(ex);
            }
        }

        /// <summary>
        /// Ends a press: while enabled it clicks (except on WPF and GTK) and restores scale 1 over
        /// 100 ms. When disabled it returns before resetting the scale.
        /// </summary>
        public void TouchEffect_TouchUpEvent(object sender, Point e)
        {
            if (!IsEnabled)
                return;

            // On WPF and GTK the gesture recognizer already calls OnClick, so calling it here as
            // well would run the command twice per tap.
            if (Device.RuntimePlatform != "WPF" && Device.RuntimePlatform != "GTK")
                OnClick();
            try
            {
                this.ScaleTo(1, 100);
            }
            catch (Exception ex)
            {
                _logger.Debug(ex);
            }
        }

        public Color OriginalBackgroundColor { get; set; }

        /// <summary>
        /// Assigning a command hooks its CanExecuteChanged through CommandChanged, so the shown
        /// content follows CanExecute.
        /// </summary>
        public static BindableProperty CommandProperty = BindableProperty.Create(
            propertyName: "Command",
            returnType: typeof(ICommand),
            declaringType: typeof(FlatButton),
            defaultValue: default(ICommand),
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: CommandChanged,
            propertyChanging: null,
            coerceValue: null,
            defaultValueCreator: null
        );

        /// <summary>
        /// Has no change callback, so a new parameter does not re-evaluate CanExecute or swap
        /// content by itself; it is read at the next refresh and at click time.
        /// </summary>
        public static BindableProperty CommandParameterProperty = BindableProperty.Create(
            propertyName: "CommandParameter",
            returnType: typeof(object),
            declaringType: typeof(FlatButton),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: null,
            propertyChanging: null,
            coerceValue: null,
            defaultValueCreator: null
        );

        /// <summary>
        /// Defaults to false, so by default each accepted click first sends a
        /// CloseModalWindowMessage; setting it to true skips that message.
        /// </summary>
        public static BindableProperty HoldFocusOnModalViewProperty = BindableProperty.Create(
           propertyName: "HoldFocusOnModalView",
           returnType: typeof(bool),
           declaringType: typeof(FlatButton),
           defaultValue: false,
           defaultBindingMode: BindingMode.OneWay,
           validateValue: null,
           propertyChanged: null,
           propertyChanging: null,
           coerceValue: null,
           defaultValueCreator: null
       );
        /// <summary>
        /// Moves the CanExecuteChanged subscription from the old command to the new one and then
        /// refreshes the content. It returns early when the control has no command afterwards.
        /// </summary>
        private static void CommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            FlatButton flatButton = bindable as FlatButton;
            if (flatButton?.Command == null) return;
            if (oldvalue is ICommand)
            {
                ((ICommand)oldvalue).CanExecuteChanged -= flatButton.CommandCanExecuteChanged;
            }
            ICommand command = newvalue as ICommand;
            if (command != null)
            {
                // Removing before adding keeps a single subscription when the same command
                // instance is assigned again.
                command.CanExecuteChanged -= flatButton.CommandCanExecuteChanged;
                command.CanExecuteChanged += flatButton.CommandCanExecuteChanged;
            }

            ((FlatButton)bindable).UpdateIsEnabled();
        }

        void CommandCanExecuteChanged(object sender, EventArgs e) =>
                UpdateIsEnabled();

        /// <summary>
        /// The view is chosen from IsEnabled and the command's CanExecute.
        /// </summary>
        void UpdateContent() => Content = IsEnabled && Command?.CanExecute(CommandParameter) != false ? EnabledContent : DisabledContent;

        /// <summary>
        /// Does nothing unless both EnabledContent and DisabledContent are set, so a button given
        /// only plain Content keeps it untouched. The swap is posted to the main thread, so a
        /// trigger raised on another thread still updates the view there.
        /// </summary>
        void UpdateIsEnabled()
        {
            if (EnabledContent != null && DisabledContent != null)
                _threadService.InvokeOnMainThread(() => UpdateContent());
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public bool HoldFocusOnModalView
        {
            get { return (bool)GetValue(HoldFocusOnModalViewProperty); }
            set { SetValue(HoldFocusOnModalViewProperty, value); }
        }

        /// <summary>
        /// Common end point for every click source. A null Command passes the CanExecute check,
        /// because the comparison then yields null rather than false. The close-modal message is
        /// sent before the command runs, and Click is raised only after Execute returns.
        /// </summary>
        protected virtual void OnClick()
        {
            if (!IsEnabled || Command?.CanExecute(CommandParameter) == false)
                return;

            if (!HoldFocusOnModalView)
            {
                _eventManager.Send(new CloseModalWindowMessage() { Sender = this });
            }

            Command?.Execute(CommandParameter);
            Click?.Invoke(this, EventArgs.Empty);
        }

        public View DisabledContent
        {
            get { return (View)GetValue(DisabledContentProperty); }
            set { SetValue(DisabledContentProperty, value); }
        }

        public View EnabledContent
        {
            get { return (View)GetValue(EnabledContentProperty); }
            set { SetValue(EnabledContentProperty, value); }
        }

        /// <summary>
        /// Setting either EnabledContent or DisabledContent triggers a refresh here.
        /// </summary>
        private static void EnabledContentPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((FlatButton)bindable).UpdateIsEnabled();
        }


        /// <summary>
        /// Detaches what the constructor and CommandChanged attached: the effect's three handlers,
        /// the effect itself, the current command's CanExecuteChanged handler, and every Click
        /// subscriber. The effect and service fields are cleared even when disposing is false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_touchEffect != null)
                    {
                        _touchEffect.TouchUpEvent -= TouchEffect_TouchUpEvent;
                        _touchEffect.TouchDownEvent -= TouchEffect_TouchDownEvent;
                        _touchEffect.MoveEvent -= TouchEffect_MoveEvent;
                        Effects.Remove(_touchEffect);
                    }

                    if (Command != null)
                        Command.CanExecuteChanged -= CommandCanExecuteChanged;

                    // A snapshot of the invocation list lets the loop remove handlers one by one;
                    // with no subscribers the empty sequence skips the loop.
                    var oldHandlers = Click?.GetInvocationList();
                    foreach (var del in (oldHandlers ?? Enumerable.Empty<Delegate>()).Cast<EventHandler>())
                    {
                        Click -= del;
                    }
                }

                _touchEffect = null;
                _eventManager = null;
                _threadService = null;

                disposedValue = true;
            }
        }

        /// <summary>
        /// No finalizer is declared in this class, so the cleanup runs only when this method is
        /// called.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
