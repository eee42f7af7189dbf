/*
 * Android scroll-view renderer that gives the native view an id and registers that id with
 * ModalScrollViewHelper. It treats touches that land outside the scroll content as taps on the
 * scroll view itself: touch effects get a touch-down, and the first tap recognizer's command runs.
 * The event is still handed to the base intercept logic afterwards.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Mivovan.Forms.Core.Extensions.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Mivovan.Forms.Core.Views.Controls.TapableScrollView), typeof(Mivovan.Droid.Controls.TapableScrollViewRenderer))]

namespace Mivovan.Droid.Controls
{
	public class TapableScrollViewRenderer : ScrollViewRenderer
	{
		protected override void OnElementChanged(VisualElementChangedEventArgs e)
		{
			base.OnElementChanged(e);

			// View.GenerateViewId exists only from API level 17, so older devices fall back to a
			// fixed id constant.
			if ((int)Build.VERSION.SdkInt >= 17)
			{
				Id = GenerateViewId();
			}
			else
			{
				Id = 2131230928;
			}

			ModalScrollViewHelper.SetScrollViewId(Id);
		}

		public override bool OnInterceptTouchEvent(MotionEvent ev)
		{
			if (Element is ScrollView scrollView)
			{
				if (scrollView.Content != null)
				{
					// Touch coordinates are in pixels and Content.Bounds is in Forms units, so the
					// point is converted before the hit test. The 1x1 rectangle stands in for the
					// touch point.
					var point = new Point(
						Context.FromPixels(ev.GetX()),
						Context.FromPixels(ev.GetY()));

					var rect = new Rectangle(point, new Size(1, 1));

					if (!scrollView.Content.Bounds.IntersectsWith(rect))
					{
						foreach (var effect in scrollView.Effects)
						{
							if (effect is TouchEffect touchEffect)
							{
								// Effects receive the raw pixel coordinates, not the converted
								// point.
								touchEffect.OnTouchDownEvent(this, new Point(ev.GetX(), ev.GetY()));
							}
						}

						foreach (var recognizer in scrollView.GestureRecognizers)
						{
							if (recognizer is TapGestureRecognizer tapGestureRecognizer)
							{
								tapGestureRecognizer.Command?.Execute(null);

								// Only the first TapGestureRecognizer runs, and its command gets a
								// null parameter.
								break;
							}
						}
					}
				}
			}

			// The return value always comes from the base, so the scroll view's own interception
			// is unchanged by the handling above.
			return base.OnInterceptTouchEvent(ev);
		}
	}
}
