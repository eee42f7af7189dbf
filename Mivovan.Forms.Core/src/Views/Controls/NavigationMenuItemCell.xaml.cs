/*
 * A navigation menu row: an icon label and a title label stacked inside a FlatButton, with
 * bindable Title, IconSource, IsItemTop, IsSelected and Command properties. Title, IconSource and
 * Command are copied into the child controls only when the binding context changes. IsItemTop and
 * IsSelected apply their styles and colors at once through change callbacks. Taps are handled by
 * the inner FlatButton, which executes the copied command.
 */
using System.Windows.Input;

using Mivovan.Forms.Core.Resources.StyleResources;

using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class NavigationMenuItemCell : ContentView
    {
        /// <summary>
        /// Child controls are built once in the constructor; the property callbacks and
        /// OnBindingContextChanged write into them directly.
        /// </summary>
        IconifiedLabel menuIconLabel;
        Label menuTextLabel;
        FlatButton button;

        public NavigationMenuItemCell()
        {
            // IsItemTop still has its default of false here, so the title starts with the bottom
            // style until OnIsItemTopPropertyChanged swaps it.
            StackLayout stack = new StackLayout()
            {
                Style = MenuStyleResources.ItemElementsContainerStyle,
                Children =
                {
                    (menuIconLabel = new IconifiedLabel()
                    {
                        Style = MenuStyleResources.ItemImageStyle
                    }),

                    (menuTextLabel = new Label()
                    {
                        Style = IsItemTop ? MenuStyleResources.TopItemTitleStyle : MenuStyleResources.BottomItemTitleStyle,
                        VerticalTextAlignment = TextAlignment.Center
                    })
                }
            };

            // On Android the inner FlatButton listens through a tap recognizer; an
            // input-transparent stack lets taps on the labels fall through to the button instead
            // of stopping at the stack.
            if (Device.OS == TargetPlatform.Android)
            {
                stack.InputTransparent = true;
            }

            // The button fills the whole cell with a fixed height of 59 and no padding, and its
            // background is what IsSelected recolors.
            button = new FlatButton()
            {
                Padding = new Thickness(0, 0, 0, 0),
                HeightRequest = 59,
                Content = stack
            };
            Content = button;
        }

        /// <summary>
        /// Defaults to an empty string and has no change callback, so its value reaches the text
        /// label only in OnBindingContextChanged.
        /// </summary>
        public static BindableProperty TitleProperty = BindableProperty.Create(
            propertyName: "Title",
            returnType: typeof(string),
            declaringType: typeof(NavigationMenuItemCell),
            defaultValue: "",
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: null,
            propertyChanging: null,
            coerceValue: null,
            defaultValueCreator: null
        );

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Used as the icon label's text, not as an image path, and like Title it is applied only
        /// when the binding context changes.
        /// </summary>
        public static BindableProperty IconSourceProperty = BindableProperty.Create(
            propertyName: "IconSource",
            returnType: typeof(string),
            declaringType: typeof(NavigationMenuItemCell),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: null,
            propertyChanging: null,
            coerceValue: null,
            defaultValueCreator: null
        );

        public string IconSource
        {
            get { return (string)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        public static BindableProperty IsItemTopProperty = BindableProperty.Create(
            propertyName: "IsItemTop",
            returnType: typeof(bool),
            declaringType: typeof(NavigationMenuItemCell),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: OnIsItemTopPropertyChanged,
            propertyChanging: null,
            coerceValue: null,
            defaultValueCreator: null
        );

        /// <summary>
        /// Switches the title between the top and bottom styles; ignored when the bindable is not a
        /// NavigationMenuItemCell.
        /// </summary>
        private static void OnIsItemTopPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            NavigationMenuItemCell menuItemCell = bindable as NavigationMenuItemCell;
            if (menuItemCell == null)
            {
                return;
            }
            menuItemCell.menuTextLabel.Style = (bool)newvalue ? MenuStyleResources.TopItemTitleStyle : MenuStyleResources.BottomItemTitleStyle;
        }

        public bool IsItemTop
        {
            get { return (bool)GetValue(IsItemTopProperty); }
            set { SetValue(IsItemTopProperty, value); }
        }

        public static BindableProperty IsSelectedProperty = BindableProperty.Create(
            propertyName: "IsSelected",
            returnType: typeof(bool),
            declaringType: typeof(NavigationMenuItemCell),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: OnIsSelectedChanged,
            propertyChanging: null,
            coerceValue: null,
            defaultValueCreator: null
        );

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// A selected cell gets a highlighted button background and a white icon; an unselected one
        /// gets a transparent background and a dark gray icon. OnBindingContextChanged repeats only
        /// the icon color, not the background.
        /// </summary>
        private static void OnIsSelectedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var portaitMenuItemCell = bindable as NavigationMenuItemCell;
            if (portaitMenuItemCell == null)
            {
                return;
            }

            if ((bool)newValue)
            {
                portaitMenuItemCell.button.BackgroundColor = Color.FromHex("#767c7e");
                portaitMenuItemCell.menuIconLabel.TextColor = Color.White;
            }
            else
            {
                portaitMenuItemCell.button.BackgroundColor = Color.Transparent;
                portaitMenuItemCell.menuIconLabel.TextColor = AppColors.DarkGrayColor.Color;
            }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// Pushes the current property values into the child controls after each new non-null
        /// binding context; with a null context the labels keep their previous text. Assigning
        /// button.Command fires FlatButton's CommandChanged, which subscribes to the command's
        /// CanExecuteChanged.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext == null)
                return;
            menuIconLabel.Text = IconSource;

            if (!IsSelected)
            {
                menuIconLabel.TextColor = AppColors.DarkGrayColor.Color;
            }
            else
            {
                menuIconLabel.TextColor = Color.White;
            }
            menuTextLabel.Text = Title;

            button.Command = Command;
        }

        /// <summary>
        /// Has no change callback, so a command assigned later reaches the inner button only on the
        /// next binding context change.
        /// </summary>
        public static BindableProperty CommandProperty = BindableProperty.Create(
            propertyName: "Command",
            returnType: typeof(ICommand),
            declaringType: typeof(NavigationMenuItemCell),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: null,
            propertyChanging: null,
            coerceValue: null,
            defaultValueCreator: null
        );
    }
}
