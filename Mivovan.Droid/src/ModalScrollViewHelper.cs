using Android.App;
using Android.Graphics;

namespace Mivovan.Droid
{
    /// <summary>
    /// Watches the activity's window for the soft keyboard (the window is panned, not resized, so
    /// the keyboard shows as a visible frame shorter than the root view) and keeps the id of the
    /// modal window's scroll view that the keyboard may cover.
    /// </summary>
    public class ModalScrollViewHelper
    {
        private static int _scrollViewId;
        private readonly Activity _activity;

        private ModalScrollViewHelper(Activity activity)
        {
            _activity = activity;
        }

        public static ModalScrollViewHelper AssistActivity(Activity activity)
        {
            return new ModalScrollViewHelper(activity);
        }

        public static void SetScrollViewId(int id)
        {
            _scrollViewId = id;
        }

        /// <summary>
        /// The keyboard is taken as shown when it hides more than a quarter of the window.
        /// </summary>
        public bool IsKeyboardShown()
        {
            var r = new Rect();
            var view = _activity.Window.DecorView;
            view.GetWindowVisibleDisplayFrame(r);
            var screenBottom = view.RootView.Height;
            return screenBottom - r.Bottom > screenBottom / 4;
        }
    }
}
