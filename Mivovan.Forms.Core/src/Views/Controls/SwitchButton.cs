using System;
using Autofac;
using Xamarin.Forms;
using Mivovan.ViewModels.EventBus;
using Mivovan.Forms.Core.Services;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.Forms.Core.Messages;

namespace Mivovan.Forms.Core.Views.Controls
{
	/// <summary>
	/// A button with two states and one of them can has a flyout menu.
	/// </summary>
    public class SwitchButton : FlatButton, IEventBusSubscriber
    {
        public static BindableProperty FlyoutTitleProperty =
            BindableProperty.Create(nameof(FlyoutTitle), typeof(string), typeof(SwitchButton), null, BindingMode.OneWay);

        public static BindableProperty IsPressedProperty =
            BindableProperty.Create(nameof(IsPressed), typeof(bool), typeof(SwitchButton), false, BindingMode.TwoWay,
                                                                      propertyChanged: IsPressedPropertyChanged);

        public static BindableProperty NormalContentProperty =
            BindableProperty.Create(nameof(NormalContent), typeof(View), typeof(SwitchButton), null, BindingMode.OneWay,
                                                                propertyChanged: NormalContentPropertyChanged);

        public static BindableProperty PressedContentProperty =
            BindableProperty.Create(nameof(PressedContent), typeof(View), typeof(SwitchButton), null, BindingMode.OneWay,
                                                                 propertyChanged: PressedContentPropertyChanged);

        public static BindableProperty FlyoutContentProperty =
            BindableProperty.Create(nameof(FlyoutContent), typeof(View), typeof(SwitchButton), null, BindingMode.OneWay);

        public static BindableProperty DropDownContentProperty =
            BindableProperty.Create(nameof(DropDownContent), typeof(View), typeof(SwitchButton), null, BindingMode.OneWay);

        public static BindableProperty IsHorizontalAlignContentProperty =
            BindableProperty.Create(nameof(IsHorizontalAlignContent), typeof(bool), typeof(SwitchButton), false, BindingMode.OneWay);

        public static BindableProperty IsVerticalAlignContentProperty =
            BindableProperty.Create(nameof(IsVerticalAlignContent), typeof(bool), typeof(SwitchButton), false, BindingMode.OneWay);

        public SwitchButton()
        {
            // NormalContent still has its default of null here unless a style has set it, so this
            // usually applies null until the property is set.
            ApplyContent(NormalContent);
            _eventManager.Subscribe<CloseModalWindowMessage>(this);

            // An empty command is set so the FlatButton click path has a command to run and
            // OnClick is reached.
            Command = new Command(() => { });
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Mivovan.Forms.Core.Views.Controls.SwitchButton"/> is sticky.
        /// If set to <c>true</c> then the button will act as a normal button, the flyout won't be displayed.
        /// </summary>
        public bool IsSticky { get; set; }

        /// <summary>
        /// Gets or sets the flyout title.
        /// </summary>
        public string FlyoutTitle
        {
            get { return (string)GetValue(FlyoutTitleProperty); }
            set { SetValue(FlyoutTitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Mivovan.Forms.Core.Views.Controls.SwitchButton"/> is pressed.
        /// When the flyout is shown this value will be true
        /// and vice versa when we click on the button again and the flyout is hidden.
        /// </summary>
        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the view that will be shown when the <see cref="Mivovan.Forms.Core.Views.Controls.SwitchButton"/> IsPressed is true.
        /// This view will be placed in some window.
        /// </summary>
        /// <value>The flyout content.</value>
        public View FlyoutContent
        {
            get { return (View)GetValue(FlyoutContentProperty); }
            set { SetValue(FlyoutContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the view that will be shown when the <see cref="Mivovan.Forms.Core.Views.Controls.SwitchButton"/> IsPressed is true.
        /// This view will be placed in the same relative layout with the switch button.
        /// </summary>
        /// <value>The flyout content.</value>
        public View DropDownContent
        {
            get { return (View)GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to align content by horizontal center line.
        /// This property is useful when the switch button moves freely on the screen,
        /// so the related window can be positioned by using the button bounds and i.e. the window will be centered related
        /// to the button bounds. Works only when the flyout content is shown in the WindowStack control.
        /// </summary>
        /// <value><c>true</c> if is horizontal align content; otherwise, <c>false</c>.</value>
        public bool IsHorizontalAlignContent
        {
            get { return (bool)GetValue(IsHorizontalAlignContentProperty); }
            set { SetValue(IsHorizontalAlignContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to align content by vertical center line.
        /// This property is useful when the switch button moves freely on the screen,
        /// so the related window can be positioned by using the button bounds and i.e. the window will be centered related
        /// to the button bounds. Works only when the flyout content is shown in the WindowStack control.
        /// </summary>
        /// <value><c>true</c> if is vertical align content; otherwise, <c>false</c>.</value>
        public bool IsVerticalAlignContent
        {
            get { return (bool)GetValue(IsVerticalAlignContentProperty); }
            set { SetValue(IsVerticalAlignContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the view of normal content that will be shown when the <see cref="Mivovan.Forms.Core.Views.Controls.SwitchButton"/> IsPressed is false.
        /// </summary>
        /// <value>The normal content.</value>
        public View NormalContent
        {
            get { return (View)GetValue(NormalContentProperty); }
            set { SetValue(NormalContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the view of pressed content that will be shown when the <see cref="Mivovan.Forms.Core.Views.Controls.SwitchButton"/> IsPressed is true.
        /// </summary>
        /// <value>The pressed content.</value>
        public View PressedContent
        {
            get { return (View)GetValue(PressedContentProperty); }
            set { SetValue(PressedContentProperty, value); }
        }

        /// <summary>
        /// Handles the <see cref="IsPressedProperty"/> changed.
        /// </summary>
        /// <param name="bindable">Bindable.</param>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        private static void IsPressedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var switchButton = bindable as SwitchButton;
            // IsPressed is read here rather than newValue; the property already holds the new
            // value when this handler runs, so both give the same state.
            switchButton.ApplyContent(switchButton.IsPressed ? switchButton.PressedContent : switchButton.NormalContent);

            // The change to true sends a message; the change to false sends one only when
            // HoldFocusOnModalView is set, otherwise closing relies on whoever turned IsPressed
            // off, usually a CloseModalWindowMessage.
            if ((bool)newValue || switchButton.HoldFocusOnModalView)
            {
                switchButton.ShowFlyout();
            }
        }

        /// <summary>
        /// Handles the <see cref="NormalContentProperty"/> changed.
        /// </summary>
        /// <param name="bindable">Bindable.</param>
        /// <param name="oldvalue">Oldvalue.</param>
        /// <param name="newvalue">Newvalue.</param>
		private static void NormalContentPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			// Normal content is applied only while the button is released, so a change while
			// pressed shows up on the next release.
			if (!((SwitchButton)bindable).IsPressed)
			{
                ((SwitchButton)bindable).ApplyContent((View)newvalue);
			}
		}

        /// <summary>
        /// Handles the <see cref="PressedContentProperty"/> changed.
        /// </summary>
        /// <param name="bindable">Bindable.</param>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
		private static void PressedContentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			// Pressed content is applied only while the button is pressed; otherwise it waits for
			// the next press.
			if (((SwitchButton)bindable).IsPressed)
			{
                ((SwitchButton)bindable).ApplyContent((View)newValue);
            }
		}

        /// <summary>
        /// Shows or hides a window with the <see cref="FlyoutContent"/>.
        /// </summary>
        private void ShowFlyout()
        {
            // FlyoutContent wins when both contents are set; DropDownContent is used only when
            // FlyoutContent is null, and with neither nothing is sent.
            if (FlyoutContent != null)
            {
                var message = new OpenDropDownWindowMessage
                {
                    PositionRectangle = UIHelper.GetBoundFromRootView(this),
                    DropView = FlyoutContent,
                    Title = FlyoutTitle,
                    IsOpen = IsPressed,
                    IsHorizontalAlignByCenter = IsHorizontalAlignContent,
                    BindingContext = BindingContext
                };
				
                _eventManager.Send(message);
            }
            else if (DropDownContent != null)
            {
                var bound = UIHelper.GetBoundFromRootView(this);
                // The drop-down is placed just under the button: for a button at Y 40 with height
                // 30 and top margin 5, Y becomes 35, which is height plus margin and not the
                // button's own Y.
                bound.Y = bound.Height + Margin.Top;

                var message = new OpenDropDownWindowMessage
                {
                    PositionRectangle = bound,
                    DropView = DropDownContent,
                    Title = null,
                    IsOpen = IsPressed,
                    IsAdjustToParent = true,
                    IsHorizontalAlignByCenter = IsHorizontalAlignContent,
                    ShowTitle = false,
                    BindingContext = BindingContext
                };

                _eventManager.Send(message);
            }
        }

        /// <summary>
        /// Hides the window with <see cref="FlyoutContent"/> when the <see cref="CloseModalWindowMessage"/> is received.
        /// Except the case when the message is sent by the <see cref="SwitchButton"/> itself.
        /// </summary>
        /// <param name="message">Message.</param>
        public void HideDropWindow(CloseModalWindowMessage message)
        {
            // Skips when already released, when there is nothing to close, or when this button
            // sent the close message itself, so its own click does not toggle it twice.
            if (!IsPressed || (FlyoutContent == null && DropDownContent == null) || message.Sender == this)
            {
                return;
            }
			
			// Switch keeps a sticky button pressed, so a sticky button stays pressed when other
			// windows close.
			Switch();
		}

        /// <summary>
        /// Fires when the <see cref="FlatButton.Command"/> is executed.
        /// Switches the button's state. And we execute the command here for DropDown click properly working,
        /// because size of modal window could be another one, which received when we moves touch through the screen.
        /// </summary>
        protected override void OnClick()
        {
            if (!IsEnabled)
            {
                return;
            }

            // Unless HoldFocusOnModalView is set, the close message goes out before Switch, so
            // other open windows close first and this button ignores its own message because
            // Sender is this.
            if (!HoldFocusOnModalView)
            {
                // hide opened modal window on click by button itself
                AppContainer.Container.Resolve<IEventBusManager>()?.Send(new CloseModalWindowMessage { Sender = this });
            }

            // execute the command here for DropDown click properly working,
            // because size of modal window could be another one, which received when we moves touch through the screen
            Command?.Execute(CommandParameter);

            // Switch runs after the command, so the command sees IsPressed as it was before the
            // click.
            Switch();
        }

        private void ApplyContent(View viewContent)
        {
			// fix for blocking abillity to click OnScreenAddUrlFormView on Android
			if (Device.OS == TargetPlatform.Android && viewContent != null)
			{
				// On Android the content is made input-transparent so touches reach the button
				// rather than the content view.
				viewContent.InputTransparent = true;
			}
			
            Content = viewContent;
        }
		
        private void Switch()
        {
            // A sticky button that is pressed never releases through Switch; only a direct set of
            // IsPressed clears it.
            if (IsPressed && IsSticky)
            {
                return;
            }
			
            // Setting IsPressed runs IsPressedPropertyChanged, which swaps the content and opens
            // the window when it becomes true.
            IsPressed = !IsPressed;
        }

        private bool disposedValue = false;

        protected override void Dispose(bool disposing)
        {
            // Guards against a second Dispose unsubscribing or disposing the base twice.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _eventManager.Unsubscribe<CloseModalWindowMessage>(this);
                }

                base.Dispose(disposing);
                disposedValue = true;
            }
        }

        /// <summary>
        /// The event bus delivers every subscribed message here; only CloseModalWindowMessage is
        /// acted on.
        /// </summary>
        public void MessageReceived(object message)
        {
            if (message is CloseModalWindowMessage)
            {
                HideDropWindow(message as CloseModalWindowMessage);
            }
        }
    }
}
