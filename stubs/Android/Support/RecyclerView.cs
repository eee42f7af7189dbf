// Stand-in for Android.Support.V7.Widget (Xamarin.Android.Support.v7.RecyclerView): RecyclerView
// with its adapter, layout manager, scroll listeners and decorations. Nothing lays out or scrolls
// here, so no item view is created and no scroll event comes.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int ScrollStateIdle = 0;

        private readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();
        private LayoutManager _layout;
        private ItemAnimator _itemAnimator;
        private int _itemViewCacheSize = 2;

        public RecyclerView(Context context) : base(context) { }

        public bool HasFixedSize { get; set; }

        internal Adapter CurrentAdapter { get; private set; }

        /// <summary>A fling needs a laid-out list to move; nothing is laid out here.</summary>
        public virtual bool Fling(int velocityX, int velocityY) => false;

        public void SetLayoutManager(LayoutManager layout)
        {
            _layout = layout;
            if (layout != null)
                layout.RecyclerView = this;
        }

        public void SetItemAnimator(ItemAnimator animator) => _itemAnimator = animator;

        public void SetAdapter(Adapter adapter) => CurrentAdapter = adapter;

        public void AddOnScrollListener(OnScrollListener listener) => _scrollListeners.Add(listener);

        public void SetItemViewCacheSize(int size) => _itemViewCacheSize = size;

        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }

            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView RecyclerView { get; set; }

            /// <summary>Item views attached: none, nothing is laid out.</summary>
            public int ChildCount => 0;

            public int ItemCount => RecyclerView?.CurrentAdapter?.ItemCount ?? 0;
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, int itemPosition, RecyclerView parent) { }
        }

        public abstract class ItemAnimator : Java.Lang.Object { }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }

            public View ItemView { get; }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            /// <summary>Would rebind the visible items; none are shown here.</summary>
            public void NotifyDataSetChanged() { }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        /// <summary>No item is laid out, so none is visible: -1 (NO_POSITION).</summary>
        public int FindFirstVisibleItemPosition() => -1;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) { SpanCount = spanCount; }

        public int SpanCount { get; set; }
    }
}
