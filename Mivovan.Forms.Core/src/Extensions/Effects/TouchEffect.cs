/*
 * Routing effect, looked up by the ID Mivovan.TouchEffect, that exposes touch-down, move, touch-up
 * and long-touch events carrying a Point. Each On method raises its event and returns whether any
 * handler was attached, so the caller can tell whether anyone received the touch. HasMoveEvent and
 * HasLongTouchEvent let the caller make that check before raising.
 */
using System;

using Xamarin.Forms;

namespace Mivovan.Forms.Core.Extensions.Effects
{
    public class TouchEffect : RoutingEffect
    {
        public event EventHandler<Point> MoveEvent;

        public event EventHandler<Point> TouchDownEvent;

        public event EventHandler<Point> TouchUpEvent;

        public event EventHandler<Point> LongTouchEvent;

        public TouchEffect() : base("Mivovan.TouchEffect")
        {
        }

        public bool HasMoveEvent => MoveEvent != null;

        public bool HasLongTouchEvent => LongTouchEvent != null;

        public bool OnMoveEvent(object sender, Point e)
        {
            MoveEvent?.Invoke(sender, e);
            return MoveEvent != null;
        }

        public bool OnTouchDownEvent(object sender, Point e)
        {
            TouchDownEvent?.Invoke(sender, e);
            return TouchDownEvent != null;
        }

        public bool OnTouchUpEvent(object sender, Point e)
        {
            TouchUpEvent?.Invoke(sender, e);
            return TouchUpEvent != null;
        }

        public bool OnLongTouchEvent(object sender, Point e)
        {
            LongTouchEvent?.Invoke(sender, e);
            return LongTouchEvent != null;
        }
    }
}
