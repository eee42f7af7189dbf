// Stand-in for Android.Support.V7.Widget (Xamarin.Android.Support.v7.RecyclerView): RecyclerView
// with its adapter, layout manager, scroll listeners and decorations. On its next layout pass after an
// adapter is set or says its data changed (a message on the main looper, as Android's next frame), the
// list asks the adapter for a holder for each item and binds it, and lays the item views out in the
// layout manager's columns; nothing scrolls here, so no scroll event comes.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int ScrollStateIdle = 0;

        private readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();
        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private bool _populateRequested;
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

        public void SetAdapter(Adapter adapter)
        {
            if (CurrentAdapter != null)
                CurrentAdapter.RecyclerView = null;
            CurrentAdapter = adapter;
            if (adapter != null)
                adapter.RecyclerView = this;
            RequestPopulate();
        }

        internal void RequestPopulate()
        {
            if (_populateRequested)
                return;
            _populateRequested = true;
            new Handler(Looper.MainLooper).Post(Populate);
        }

        /// <summary>A holder for each of the adapter's items, bound to its position; the others leave.</summary>
        private void Populate()
        {
            _populateRequested = false;
            var count = CurrentAdapter?.ItemCount ?? 0;
            for (; _holders.Count > count; _holders.RemoveAt(_holders.Count - 1))
                RemoveView(_holders[_holders.Count - 1].ItemView);
            for (var position = 0; position < count; position++)
            {
                if (position == _holders.Count)
                {
                    _holders.Add(CurrentAdapter.OnCreateViewHolder(this, 0));
                    AddView(_holders[position].ItemView);
                }
                CurrentAdapter.OnBindViewHolder(_holders[position], position);
            }
            if (Width > 0)
                OnLayout(true, 0, 0, Width, Height);
        }

        public void AddOnScrollListener(OnScrollListener listener) => _scrollListeners.Add(listener);

        public void SetItemViewCacheSize(int size) => _itemViewCacheSize = size;

        /// <summary>Rows of the layout manager's span count, each as tall as its tallest item.</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            var span = System.Math.Max(1, (_layout as GridLayoutManager)?.SpanCount ?? 1);
            var columnWidth = (r - l - PaddingLeft - PaddingRight) / span;
            var top = PaddingTop;
            for (var first = 0; first < _holders.Count; first += span)
            {
                var row = _holders.Skip(first).Take(span).Select(h => h.ItemView).ToList();
                foreach (var item in row)
                    item.Measure(MeasureSpec.MakeMeasureSpec(columnWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                var height = row.Max(v => v.MeasuredHeight);
                for (var column = 0; column < row.Count; column++)
                    row[column].Layout(PaddingLeft + column * columnWidth, top, PaddingLeft + (column + 1) * columnWidth, top + height);
                top += height;
            }
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }

            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView RecyclerView { get; set; }

            /// <summary>Item views attached.</summary>
            public int ChildCount => RecyclerView?.Children.Count ?? 0;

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
            internal RecyclerView RecyclerView { get; set; }

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            /// <summary>The list rebinds its items to the adapter's data on its next layout pass.</summary>
            public void NotifyDataSetChanged() => RecyclerView?.RequestPopulate();
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        /// <summary>Nothing scrolls: the first item, else -1 (NO_POSITION).</summary>
        public int FindFirstVisibleItemPosition() => ItemCount > 0 ? 0 : -1;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) { SpanCount = spanCount; }

        public int SpanCount { get; set; }
    }
}
