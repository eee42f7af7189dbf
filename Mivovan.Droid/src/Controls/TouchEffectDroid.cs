using System.Linq;
using Android.Views;
using Mivovan.Forms.Core.Extensions.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("Mivovan")]
[assembly: ExportEffect(typeof(Mivovan.Droid.Controls.TouchEffectDroid), "TouchEffect")]

namespace Mivovan.Droid.Controls
{
    /// <summary>
    /// Android side of TouchEffect ("Mivovan.TouchEffect"): the native view's touches raise the
    /// effect's down, move and up events with the element as sender and the point in pixels; the
    /// touch is handled when the event has a subscriber.
    /// </summary>
    public class TouchEffectDroid : PlatformEffect
    {
        private TouchEffect _effect;
        private Android.Views.View _view;

        protected override void OnAttached()
        {
            _effect = Element.Effects.OfType<TouchEffect>().FirstOrDefault();
            _view = Control ?? Container;
            _view.Touch += OnTouch;
        }

        protected override void OnDetached()
        {
            _view.Touch -= OnTouch;
        }

        private void OnTouch(object sender, Android.Views.View.TouchEventArgs e)
        {
            var point = new Point(e.Event.GetX(), e.Event.GetY());
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    e.Handled = _effect.OnTouchDownEvent(Element, point);
                    break;
                case MotionEventActions.Move:
                    e.Handled = _effect.OnMoveEvent(Element, point);
                    break;
                case MotionEventActions.Up:
                    e.Handled = _effect.OnTouchUpEvent(Element, point);
                    break;
                default:
                    e.Handled = false;
                    break;
            }
        }
    }
}
