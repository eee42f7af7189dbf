/*
 * Shows a Forms GridView as a RecyclerView grid whose column count follows the element's width,
 * item width and MaxItemsPerRow. GridViewAdapter supplies the cells, and a scroll listener fires
 * LoadMoreCommand near the end of the list. The renderer registers itself as the element's
 * IGridViewProvider so the element can ask it to reload data. Each GridViewCellContainer does its
 * binding, first layout and renderer creation through one static PausableHandler. UpdateGridLayout
 * pauses that handler on every layout change and resumes it two seconds after the last one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Android.Support.V7.Widget;
using Mivovan.Forms.Core.Views.Controls;
using Xamarin.Forms.Platform.Android;

using Xamarin.Forms;

using Android.Content.Res;

using Android.App;

using Android.OS;

using Mivovan.Core.Models.Interfaces;

using Mivovan.Core.Services.Helper;

using Mivovan.Droid.Extensions;

using Mivovan.Forms.Core;

using Autofac;

using Android.Runtime;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Mivovan.Forms.Core.Views.Controls.GridView), typeof(Mivovan.Droid.Controls.GridViewRenderer))]

namespace Mivovan.Droid.Controls
{
    public class GridViewRenderer : Xamarin.Forms.Platform.Android.AppCompat.ViewRenderer<GridView, Android.Views.ViewGroup>, IGridViewProvider
    {
        /// <summary>
        /// Watches downward scrolling and runs the element's LoadMoreCommand once the last item is
        /// on screen; the loading flag is cleared when it fires and set back to true by the
        /// renderer when ItemsSource changes.
        /// </summary>
        private class LoadMoreScrollListener : RecyclerView.OnScrollListener
        {
            GridLayoutManager _layoutManager;
            GridView _element;

            int pastVisiblesItems, visibleItemCount, totalItemCount;

            public bool loading = true;

            public LoadMoreScrollListener(GridLayoutManager? layoutManager, GridView element)
            {
                _element = element;
                _layoutManager = layoutManager;
            }

            public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
                if (_layoutManager != null || _element != null)
                {
                    // Only a scroll step of more than 50 px downward counts, so small or upward
                    // movements never trigger loading.
                    if (dy > 50) //check for scroll down
                    {
                        visibleItemCount = _layoutManager.ChildCount;
                        totalItemCount = _layoutManager.ItemCount;
                        pastVisiblesItems = _layoutManager.FindFirstVisibleItemPosition();

                        // The first visible position plus the visible child count reaching the
                        // total means the end is shown: with 20 items, first visible 14 and 6
                        // children, 14 + 6 = 20 triggers it.
                        if ((visibleItemCount + pastVisiblesItems) >= totalItemCount)
                        {
                            //load more here
                            loading = false;
                            _element.LoadMoreCommand?.Execute(null);
                        }
                    }
                }
            }

            /// <summary>
            /// Drops the element and layout manager references so the disposed listener holds
            /// neither.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                _element = null;
                _layoutManager = null;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Read once when the class is first used and shared by all renderers.
        /// </summary>
        static bool _isSmallDisplay = DisplayMetric.IsSmallDisplay;
        /// <summary>
        /// Fallback row height in Forms units that cells use before their content can be measured.
        /// </summary>
        public static int DefaultRowHeight => 400;

        ILogger? _logger;
        readonly Orientation orientation;

        private Android.Support.V7.Widget.RecyclerView.LayoutManager? _layoutManager;
        private GridViewAdapter? _adapter;
        private RecyclerView? _recyclerView;

        private LoadMoreScrollListener? _scroller;

        public GridViewRenderer()
        {
            // The logger comes from the app's Autofac container at construction, before any
            // element is attached.
            _logger = Mivovan.Forms.Core.DIContainer.AppContainer.Container.Resolve<ILogger>();
        }

        /// <summary>
        /// Called through IGridViewProvider; before the native control exists there is no adapter
        /// and the call does nothing.
        /// </summary>
        public void ReloadData()
        {
            // avoid crash if exception is thrown
            if (_adapter is not null)
            {
                _adapter.NotifyDataSetChanged();
            }
        }

        protected override void OnConfigurationChanged(Configuration? newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // An orientation change replays OnElementChanged with the same element as old and new,
            // which re-registers the provider and builds a new native control, adapter and
            // listeners.
            if (newConfig != null && newConfig.Orientation != orientation)
            {
                OnElementChanged(new Xamarin.Forms.Platform.Android.ElementChangedEventArgs<GridView>(Element, Element));
            }
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<GridView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Unhooks the old element so it no longer calls into this renderer; because this
                // runs before the new element is hooked, a replayed change with the same element
                // still ends registered.
                e.OldElement.GridViewProvider = null;
                // cleanup old element due to recycling.
            }

            if (e.NewElement == null)
            {
                return;
            }

            e.NewElement.GridViewProvider = this;

            SetNativeControl(CreateNativeControl());
        }

        protected override void OnElementPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Any spacing, padding, item width, row limit or width change recomputes the span
            // count.
            if (
                e.PropertyName == GridView.ItemWidthProperty.PropertyName ||
                e.PropertyName == GridView.ContentPaddingBottomProperty.PropertyName ||
                e.PropertyName == GridView.ContentPaddingLeftProperty.PropertyName ||
                e.PropertyName == GridView.ContentPaddingRightProperty.PropertyName ||
                        e.PropertyName == GridView.ContentPaddingTopProperty.PropertyName ||
                e.PropertyName == GridView.CenterAsFilledRowProperty.PropertyName ||
                e.PropertyName == GridView.SectionPaddingBottomProperty.PropertyName ||
                e.PropertyName == GridView.MaxItemsPerRowProperty.PropertyName ||
                        e.PropertyName == GridView.SectionPaddingTopProperty.PropertyName ||
                e.PropertyName == GridView.WidthProperty.PropertyName)
            {
                UpdateGridLayout();
            }

            if (e.PropertyName == GridView.ItemsSourceProperty.PropertyName)
            {
                // ItemsSource can change before the native control is built; CreateNativeControl
                // then reads the current source when it runs.
                if (_adapter is null)
                {
                    return;
                }

                _adapter.Items = Element.ItemsSource;
                // Re-arms the load-more listener for the new data.
                _scroller.loading = true;
                UpdateGridLayout();
            }
        }

        protected override Android.Views.ViewGroup? CreateNativeControl()
        {
            // Built on the application context, while the layout manager and adapter use the
            // renderer's context.
            _recyclerView = new HeavyRecyclerView(Android.App.Application.Context);

            // Starts with one column; UpdateGridLayout at the end of this method sets the real
            // span count.
            _layoutManager = new GridLayoutManager(Context, 1);

            _recyclerView.SetLayoutManager(_layoutManager);
            _recyclerView.SetWillNotDraw(true);
            // Without an item animator, data changes show at once with no change animations.
            _recyclerView.SetItemAnimator(null);
            _recyclerView.HasFixedSize = false;
            _recyclerView.HorizontalScrollBarEnabled = false;
            _recyclerView.VerticalScrollBarEnabled = true;
            // With clipping off, items scroll through the padded area instead of being cut at its
            // edge; the padding values are Section padding converted from Forms units to pixels.
            _recyclerView.SetClipToPadding(false);
            _recyclerView.SetPadding(
                (int)Context.ToPixels(Element.SectionPaddingLeft),
                (int)Context.ToPixels(Element.SectionPaddingTop),
                (int)Context.ToPixels(Element.SectionPaddingRight),
                (int)Context.ToPixels(Element.SectionPaddingBottom));

            _adapter = new GridViewAdapter(Element.ItemsSource, Element, Context);
            _recyclerView.SetAdapter(_adapter);
            _recyclerView.AddOnScrollListener((new PausingScrollListener()));

            // _layoutManager is created as a GridLayoutManager just above, so the cast yields it.
            _scroller = new LoadMoreScrollListener(_layoutManager as GridLayoutManager, Element);
            _recyclerView.AddOnScrollListener(_scroller);
            UpdateGridLayout();
            return _recyclerView;
        }

        protected override void Dispose(bool disposing)
        {
            // Each disposal has its own try, so an ObjectDisposedException from one, logged at
            // debug level, does not stop the others.
            try
            {
                _adapter?.Dispose();
                _adapter = null;
            }
            catch (ObjectDisposedException ex)
            {
                _logger.Debug(ex);
            }

            try
            {
                _scroller?.Dispose();
                _scroller = null;
            }
            catch (ObjectDisposedException ex)
            {
                _logger.Debug(ex);
            }

            try
            {
                _layoutManager?.Dispose();
                _layoutManager = null;
            }
            catch (ObjectDisposedException ex)
            {
                _logger.Debug(ex);
            }

            _recyclerView = null;
            // The logger is cleared only after every step that may log.
            _logger = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// How long after the last layout change cell work stays paused.
        /// </summary>
        readonly TimeSpan DEBOUNCE_TIME = TimeSpan.FromSeconds(2);
        CancellationTokenSource cts = new CancellationTokenSource();
        private void UpdateGridLayout()
        {
            // Cancelling the previous token makes its pending delay end in cancellation, so only
            // the latest call's task resumes the handler; a burst of calls keeps cells paused
            // until two seconds after the last one.
            cts.Cancel();
            GridViewCellContainer.PausableHandler.Pause();
            cts = new CancellationTokenSource();
            Task.Run(async () =>
            {
                await Task.Delay(DEBOUNCE_TIME, cts.Token);
                GridViewCellContainer.PausableHandler.Resume();
            }, cts.Token);

            var itemSource = Element.ItemsSource;

            int horizontalSpacing = 0;
            int itemsPerRow = 1;
            // With no layout manager or no width yet, one column is used.
            if (_layoutManager != null && Element.Width > 0)
            {
                float x = (float)Element.Width;
                // Column spacing is fixed at 10 units before the column count is computed.
                Element.ColumnSpacing = 10;

                if (_isSmallDisplay)
                {
                    // Small displays get a 10-unit left margin on the grid.
                    Element.Margin = new Thickness(10, 0, 0, 0);
                }

                // Column spacing added for exact column division.
                itemsPerRow = (int)Math.Floor(((float)x + Element.ColumnSpacing) / (Element.ItemWidth + Element.ColumnSpacing));

                // For the count above, width 400, item width 120 and spacing 10 give floor(410 /
                // 130) = 3. A MaxItemsPerRow other than −1 replaces that count outright, and
                // either way the result is capped at 5 below.
                if (Element.MaxItemsPerRow is not -1)
                {
                    itemsPerRow = Element.MaxItemsPerRow;
                }
                itemsPerRow = Math.Min(itemsPerRow, 5);

                // Watch out for negative values!
                horizontalSpacing = (int)(Element.ColumnSpacing);
                _logger.Debug($"width {_recyclerView.Width} items {itemsPerRow} padding {horizontalSpacing} iwidth {Element.ItemWidth} ");
                // Keeps ten rows' worth of off-screen views cached, e.g. 30 for three columns.
                _recyclerView.SetItemViewCacheSize(itemsPerRow * 10);
            }

            if (_layoutManager is GridLayoutManager manager)
            {
                // At least one span, so a zero or negative count from a narrow width or
                // MaxItemsPerRow still gives one column.
                manager.SpanCount = Math.Max(1, itemsPerRow);
            }

        }

    }

    /// <summary>
    /// Native host for one FastGridCell: creates the cell's renderer, applies binding contexts and
    /// lays out the Forms view, all through the shared PausableHandler, and draws a background
    /// overlay over the top part of the cell.
    /// </summary>
    public class GridViewCellContainer : Android.Views.ViewGroup
    {
        /// <summary>
        /// Shared by every cell on the main looper, so pausing it from UpdateGridLayout holds work
        /// for all cells at once.
        /// </summary>
        static readonly PausableHandler handler = new PausableHandler(Looper.MainLooper);

        /// <summary>
        /// Supplies short random delays that spread posted cell work over a few milliseconds.
        /// </summary>
        static readonly Random rnd = new Random();

        Xamarin.Forms.Platform.Android.IVisualElementRenderer _renderer;

        FastGridCell _viewCell;
        Size calculatedSize;

        Java.Lang.Runnable _runUpdate;
        Java.Lang.Runnable _runLayout;

        Android.Graphics.Drawables.LayerDrawable _backgroundLayers;

        object _lastBindingContext;

        public static PausableHandler PausableHandler => handler;

        public FastGridCell ViewCell
        {
            get
            {
                return _viewCell;
            }
        }

        /// <summary>
        /// Height in Forms units covered by the background overlay: 190 on small displays, 220
        /// otherwise.
        /// </summary>
        public double delta => DisplayMetric.IsSmallDisplay ? 190 : 220;

        public GridViewCellContainer(
            Android.Content.Context context, Mivovan.Forms.Core.Views.Controls.FastGridCell fastGridCell, Size initialCellSize) : base(context)
        {
            calculatedSize.Width = initialCellSize.Width;
            calculatedSize.Height = initialCellSize.Height;

            // Applies the latest binding context and refreshes the renderer's layout; Update sets
            // _lastBindingContext before posting this.
            _runUpdate = new Java.Lang.Runnable(() =>
            {
                _viewCell.BindingContext = _lastBindingContext;
                _renderer?.UpdateLayout();
            });


            // Lays the Forms view out at the stored size and shows the native view that Update
            // hid; skipped until the renderer exists.
            _runLayout = new Java.Lang.Runnable(() =>
            {
                if (_renderer == null)
                {
                    return;
                }

                _renderer.Element.Layout(new Rectangle(0, 0, calculatedSize.Width, calculatedSize.Height));
                _renderer.UpdateLayout();
                _renderer.ViewGroup.Visibility = Android.Views.ViewStates.Visible;
            });

            _viewCell = fastGridCell;
            SetupBackground();

            // The cell is prepared and its renderer created and added later on the handler, so
            // _renderer is null until then, and this step is held back while the handler is
            // paused.
            handler.Post(() =>
            {
                _viewCell.PrepareCell();
                _renderer = _viewCell.View.GetOrCreateRenderer();
                AddView(_renderer.ViewGroup);
            });


        }

        public void Update(object bindingContext)
        {
            // The same context by reference is ignored, so rebinding a cell to its current item
            // does no work.
            if (_lastBindingContext == bindingContext)
            {
                return;
            }

            if (_renderer != null)
            {
                // Hidden while the new binding is pending; _runLayout makes it visible again.
                _renderer.ViewGroup.Visibility = Android.Views.ViewStates.Invisible;
            }

            // Removing any pending update first means only the newest context is applied, 10 to 49
            // ms later.
            handler.RemoveCallbacks(_runUpdate);
            _lastBindingContext = bindingContext;
            handler.PostDelayed(_runUpdate, rnd.Next(10, 50));
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Stores the height in Forms units for _runLayout; the width keeps its value from the
            // constructor.
            calculatedSize.Height = (int)Context.FromPixels(b - t);
            // Insets the overlay 1 px from the top and by height minus delta from the bottom, so
            // it covers the top delta units: a 300-unit cell with delta 220 gets an 80-unit bottom
            // inset.
            _backgroundLayers.SetLayerInset(1,
                0,
                1,
                0,
                (int)Context.ToPixels(((int)calculatedSize.Height) - delta));
            this.SetMinimumHeight(b - t);

            handler.RemoveCallbacks(_runLayout);
            // Layout of the Forms view is deferred by 1 to 9 ms, replacing any layout still
            // pending.
            handler.PostDelayed(_runLayout, rnd.Next(1, 10));
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The width is taken as offered, whatever the spec's mode.
            int width = MeasureSpec.GetSize(widthMeasureSpec);
            int height;

            double estHeight = GridViewRenderer.DefaultRowHeight;
            try
            {
                // Measures the Forms view at that width with unbounded height, margins included.
                // Before the renderer exists, or if measuring throws, the 400-unit default is
                // used, e.g. 800 px at density 2.
                estHeight = _renderer?.Element.Measure(Context.FromPixels(width), double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height ?? GridViewRenderer.DefaultRowHeight;
            }
            catch { }

            height = (int)Context.ToPixels(estHeight);
            SetMeasuredDimension(width, height);
        }

        void SetupBackground()
        {
            Android.Graphics.Drawables.Drawable overlayBackground;
            // API 21 and later load the drawable from the context; older levels go through
            // Resources.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                overlayBackground = Context.GetDrawable(Resource.Drawable.cell_background);
            }
            else
            {
                overlayBackground = Context.Resources.GetDrawable(Resource.Drawable.cell_background);
            }

            // Layer 0 is transparent; layer 1 is the cell_background overlay, positioned by the
            // insets.
            _backgroundLayers = new Android.Graphics.Drawables.LayerDrawable(new Android.Graphics.Drawables.Drawable[] {
                new Android.Graphics.Drawables.ColorDrawable (Xamarin.Forms.Color.Transparent.ToAndroid()),
                overlayBackground
            });
            _backgroundLayers.SetLayerInset(1,
                0,
                1,
                0,
                (int)Context.ToPixels((int)calculatedSize.Height - delta));

            if ((int)Android.OS.Build.VERSION.SdkInt < 16)
            {
#pragma warning disable CS0618
                SetBackgroundDrawable(_backgroundLayers);
#pragma warning restore CS0618
            }
            else
            {
                Background = _backgroundLayers;
            }
        }

    }

    /// <summary>
    /// Gives grid items column spacing: the first and last column of each row get the full spacing
    /// on their outer edge and half on inner edges, so neighbours end up the full amount apart;
    /// every item gets rowSpacing below it.
    /// </summary>
    class SpacesItemDecoration : RecyclerView.ItemDecoration
    {
        readonly int columnSpacing;
        readonly int rowSpacing;
        int numberOfItems;
        readonly int numberOfItemsPerRow;
        readonly int topSpacing;
        readonly int bottomSpacing;

        public SpacesItemDecoration(int cs, int rs, int n, int nr, int t, int b)
        {
            columnSpacing = cs;
            rowSpacing = rs;
            numberOfItems = n;
            numberOfItemsPerRow = nr;
            topSpacing = t;
            bottomSpacing = b;
        }

        public override void GetItemOffsets(Android.Graphics.Rect outRect, int itemPosition, RecyclerView parent)
        {
            // With spacing 10 and 3 per row, positions 0, 1 and 2 get left/right 10/5, 5/5 and
            // 5/10; numberOfItemsPerRow must be non-zero for the modulo.
            if (itemPosition % numberOfItemsPerRow == 0)
            {
                // left item
                outRect.Left = columnSpacing;
            }
            else
            {
                outRect.Left = columnSpacing / 2;
            }
            if (itemPosition % numberOfItemsPerRow == numberOfItemsPerRow - 1)
            {
                // right item
                outRect.Right = columnSpacing;
            }
            else
            {
                outRect.Right = columnSpacing / 2;
            }

            outRect.Bottom = rowSpacing;
        }
    }

    /// <summary>
    /// Gives each item half the column spacing on both sides, so neighbours are the full spacing
    /// apart (5 + 5 for 10), and rowSpacing below.
    /// </summary>
    class HorizontalSpacesItemDecoration : RecyclerView.ItemDecoration
    {
        readonly int columnSpacing;
        readonly int rowSpacing;

        public HorizontalSpacesItemDecoration(int c, int r)
        {
            rowSpacing = r;
            columnSpacing = c;

        }

        public override void GetItemOffsets(Android.Graphics.Rect outRect, int itemPosition, RecyclerView parent)
        {
            // left item

            outRect.Left = columnSpacing / 2;

            // right item

            outRect.Right = columnSpacing / 2;

            outRect.Bottom = rowSpacing;
        }
    }
}
