/*
 * Draws a square check box: a gray box under a smaller white box leaves a one-unit border, with a
 * check image on top. A tap flips Checked, and the property-changed callback shows or hides the
 * image to match.
 */
using System;
using Mivovan.Forms.Core.Views.Helpers;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
	public class CrossCheckBox : ContentView
	{
		public event EventHandler<bool> CheckedChanged;
		public static readonly BindableProperty CheckedProperty =
			BindableProperty.Create("Checked", typeof(bool), typeof(CrossCheckBox), false, BindingMode.TwoWay, propertyChanged: OnCheckedPropertyChanged);

		/// <summary>
		/// CheckedChanged fires only from this setter, and only when the value really changes; a
		/// binding that sets CheckedProperty directly updates the image without raising it.
		/// </summary>
		public bool Checked
		{
			get => (bool)GetValue(CheckedProperty);
			set
			{
				if (Checked == value)
				{
					return;
				}
				SetValue(CheckedProperty, value);
				CheckedChanged?.Invoke(this, value);
			}
		}
		private BoxView _border;
		private Image image;

		public CrossCheckBox()
		{
			BackgroundColor = Color.Transparent;
			WidthRequest = 40;
			HeightRequest = 40;
			image = new Image
			{
				Source =ImageHelper.GetImageSource("check.png"),
				IsVisible = false,
				Aspect = Aspect.AspectFit,
				InputTransparent = true
			};
			image.WidthRequest = 21;
			image.HeightRequest = 21;
			_border = new BoxView
			{
				WidthRequest = 21,
				HeightRequest = 21,
				HorizontalOptions =LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				InputTransparent = true
			};
			// The border color is chosen once here from IsEnabled; later changes to IsEnabled do
			// not repaint it.
			_border.BackgroundColor = IsEnabled ? Color.Gray : Color.FromHex("#666666");
			var s = new Grid
			{
				WidthRequest = 21,
				HeightRequest = 21,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
			};
			// Later children draw over earlier ones, so the white box hides all but a one-unit
			// edge of the border.
			s.Children.Add(_border);
			s.Children.Add(new BoxView
			{
				WidthRequest = 19,
				HeightRequest = 19,
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				InputTransparent = true
			});
			s.Children.Add(image);
			Content = s;
			// On WPF and GTK a tap gesture flips Checked and the early return skips the touch
			// effect, so only one input path is wired.
			if (Device.RuntimePlatform == "WPF" || Device.RuntimePlatform == "GTK")
			{
				var c = new TapGestureRecognizer { };
				c.Tapped += (sender, e) => Checked = !Checked;
				GestureRecognizers.Add(c);
				return;
			}
			var t = new NoLongTouchEffect();
			t.TouchUpEvent += TouchEffectOnTouchUpEvent;
			Effects.Add(t);
		}
		private void TouchEffectOnTouchUpEvent(object sender, Point point)
		{
			Checked = !Checked;
		}
		private static void OnCheckedPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			((CrossCheckBox)bindable).UpdateCheck((bool)newvalue);
			
		}
		private void UpdateCheck(bool isChecked)
		{
			image.IsVisible = isChecked;
		}
	}
}
