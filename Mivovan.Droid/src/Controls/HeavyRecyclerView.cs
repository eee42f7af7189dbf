/*
 * RecyclerView that halves vertical fling velocity before the base fling, so vertical flings
 * travel less; horizontal velocity is unchanged.
 */
using Android.Content;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;

namespace Mivovan.Droid.Controls
{
    internal class HeavyRecyclerView : RecyclerView
    {
        public HeavyRecyclerView(Context context) : base(context)
        {
        }

        public override bool Fling(int velocityX, int velocityY)
        {
            velocityY /= 2;
            return base.Fling(velocityX, velocityY);
        }
    }
}
