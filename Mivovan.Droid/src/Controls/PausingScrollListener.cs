/*
 * Pauses the shared GridViewCellContainer.PausableHandler during fast vertical scrolling and
 * resumes it once the RecyclerView comes to rest.
 */
using System;
using Android.Support.V7.Widget;

namespace Mivovan.Droid.Controls
{
    public class PausingScrollListener : RecyclerView.OnScrollListener
    {
        public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
        {
            base.OnScrollStateChanged (recyclerView, newState);

            if (newState == RecyclerView.ScrollStateIdle)
            {
                GridViewCellContainer.PausableHandler.Resume();
            }
        }

        public override void OnScrolled (RecyclerView recyclerView, int dx, int dy)
        {
			base.OnScrolled (recyclerView, dx, dy);

			// Only a scroll step of more than 30 pixels in either direction pauses. For example,
			// dy = -45 pauses, while dy = 30 leaves the handler running.
			if (Math.Abs(dy) > 30)
			{
                GridViewCellContainer.PausableHandler.Pause();
            }
        }
    }
}
