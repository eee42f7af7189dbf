// Stand-in for Android.Views (Mono.Android): View and ViewGroup as a plain tree (no drawing; a touch
// given to a view goes to its touch listeners), Window with its decor view, measure specs, key/motion
// events and action modes.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
        AtMost = unchecked((int)0x80000000),
    }

    [Flags]
    public enum SoftInput
    {
        AdjustPan = 0x20,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        TranslucentStatus = 0x04000000,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000),
    }

    public enum ActionModeType
    {
        Primary = 0,
        Floating = 1,
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public enum Keycode
    {
        Headsethook = 79,
        MediaPlayPause = 85,
        MediaStop = 86,
        MediaNext = 87,
        MediaPrevious = 88,
        MediaPlay = 126,
        MediaPause = 127,
    }

    public class View : Java.Lang.Object
    {
        private static int s_nextId;
        private int _width;
        private int _height;
        private bool _hasFocus;

        public View(Context context) { Context = context; }

        public View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Context = Application.Context;
        }

        public Context Context { get; }

        public Resources Resources => Context.Resources;

        public int Id { get; set; } = -1;

        public int Width => _width;

        public int Height => _height;

        public int MeasuredHeight { get; private set; }

        public int MeasuredWidth { get; private set; }

        public Drawable Background { get; set; }

        public ViewStates Visibility { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public bool HorizontalScrollBarEnabled { get; set; } = true;

        public bool VerticalScrollBarEnabled { get; set; } = true;

        internal int PaddingLeft, PaddingTop, PaddingRight, PaddingBottom, MinimumHeight;

        internal ViewGroup Parent { get; set; }

        internal void RemoveFromParent() => Parent?.RemoveView(this);

        internal Window AttachedWindow => (RootView as DecorView)?.Window;

        public View RootView
        {
            get
            {
                View view = this;
                while (view.Parent != null)
                    view = view.Parent;
                return view;
            }
        }

        /// <summary>The window's token while the view is in a window; null otherwise.</summary>
        public IBinder WindowToken => AttachedWindow?.Token;

        public bool HasFocus
        {
            get => _hasFocus;
            internal set
            {
                if (_hasFocus == value)
                    return;
                _hasFocus = value;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(value));
            }
        }

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public event EventHandler<TouchEventArgs> Touch;

        /// <summary>A touch on this view: its touch listeners take it first, else the view itself.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>
        /// Gives 1, 2, 3 and on without end, unlike Android, which wraps back to 1 before reaching
        /// the range used for resource ids.
        /// </summary>
        public static int GenerateViewId() => Interlocked.Increment(ref s_nextId);

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetBackgroundDrawable(Drawable background) => Background = background;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetWillNotDraw(bool willNotDraw) { }

        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;

        /// <summary>Nothing draws here.</summary>
        public void Invalidate() { }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            SetMeasuredDimension(DefaultSize(0, widthMeasureSpec), DefaultSize(MinimumHeight, heightMeasureSpec));

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        private static int DefaultSize(int size, int measureSpec) =>
            MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec);

        internal void Layout(int left, int top, int right, int bottom)
        {
            _width = right - left;
            _height = bottom - top;
            (this as ViewGroup)?.DispatchLayout(left, top, right, bottom);
        }

        /// <summary>The window's area not covered by system bars or a keyboard: the whole screen here.</summary>
        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            var metrics = Resources.DisplayMetrics;
            outRect.Left = 0;
            outRect.Top = 0;
            outRect.Right = metrics.WidthPixels;
            outRect.Bottom = metrics.HeightPixels;
        }

        protected virtual void OnAttachedToWindow() { }

        internal virtual void DispatchAttachedToWindow() => OnAttachedToWindow();

        protected virtual void OnDraw(Canvas canvas) { }

        protected virtual void OnConfigurationChanged(Configuration newConfig) { }

        internal virtual void DispatchConfigurationChanged(Configuration newConfig) => OnConfigurationChanged(newConfig);

        public virtual ActionMode StartActionMode(ActionMode.ICallback callback) =>
            Parent?.StartActionModeForChild(this, callback);

        public virtual ActionMode StartActionMode(ActionMode.ICallback callback, [GeneratedEnum] ActionModeType type) =>
            Parent?.StartActionModeForChild(this, callback, type);

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }

            public bool HasFocus { get; }
        }

        public static class MeasureSpec
        {
            private const int ModeMask = unchecked((int)0xC0000000);

            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;

            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);
        }
    }

    public abstract class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal IReadOnlyList<View> Children => _children;

        public void AddView(View child)
        {
            // A child that already has a parent is taken anyway and stays in its old parent's
            // list, unlike Android, which throws.
            child.Parent = this;
            _children.Add(child);
            if (AttachedWindow != null)
                child.DispatchAttachedToWindow();
        }

        public void RemoveView(View child)
        {
            if (_children.Remove(child))
                child.Parent = null;
        }

        /// <summary>
        /// Ignored, as nothing is drawn or clipped here.
        /// </summary>
        public void SetClipToPadding(bool clipToPadding) { }

        protected abstract void OnLayout(bool changed, int l, int t, int r, int b);

        /// <summary>
        /// changed is always true here; Android passes true only when the view's size or position
        /// changed.
        /// </summary>
        internal void DispatchLayout(int l, int t, int r, int b) => OnLayout(true, l, t, r, b);

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            foreach (var child in _children)
                child.DispatchAttachedToWindow();
        }

        internal override void DispatchConfigurationChanged(Configuration newConfig)
        {
            base.DispatchConfigurationChanged(newConfig);
            foreach (var child in _children.ToArray())
                child.DispatchConfigurationChanged(newConfig);
        }

        /// <summary>A touch is given straight to the view it is meant for, past its groups: none intercepts one.</summary>
        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        /// <summary>Passed up to the window; with no window, no mode starts.</summary>
        public virtual ActionMode StartActionModeForChild(View originalView, ActionMode.ICallback callback) =>
            Parent?.StartActionModeForChild(originalView, callback);

        public virtual ActionMode StartActionModeForChild(View originalView, ActionMode.ICallback callback, [GeneratedEnum] ActionModeType type) =>
            Parent?.StartActionModeForChild(originalView, callback, type);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }

    /// <summary>The window's root view: the size of the screen.</summary>
    internal sealed class DecorView : ViewGroup
    {
        public DecorView(Window window, Context context) : base(context)
        {
            Window = window;
            var metrics = context.Resources.DisplayMetrics;
            Layout(0, 0, metrics.WidthPixels, metrics.HeightPixels);
        }

        public Window Window { get; }

        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
    }

    public class Window : Java.Lang.Object
    {
        private sealed class WindowToken : Java.Lang.Object, IBinder { }

        internal Window(Context context)
        {
            DecorView = new DecorView(this, context);
        }

        public View DecorView { get; }

        internal IBinder Token { get; } = new WindowToken();

        internal WindowManagerFlags Flags { get; private set; }

        internal Color StatusBarColor { get; private set; }

        /// <summary>The focused view; nothing takes focus without touch or keys here.</summary>
        internal View CurrentFocus => null;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void SetStatusBarColor(Color color) => StatusBarColor = color;
    }

    public class KeyEvent : Java.Lang.Object, IParcelable
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;

        internal MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        public MotionEventActions Action { get; }

        public float GetX() => _x;

        public float GetY() => _y;
    }

    public interface IMenu { }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public abstract class ActionMode : Java.Lang.Object
    {
        public abstract void Finish();

        public interface ICallback
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            void OnDestroyActionMode(ActionMode mode);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }

        public abstract class Callback2 : Java.Lang.Object, ICallback
        {
            public abstract bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            public abstract bool OnCreateActionMode(ActionMode mode, IMenu menu);
            public abstract void OnDestroyActionMode(ActionMode mode);
            public abstract bool OnPrepareActionMode(ActionMode mode, IMenu menu);

            public virtual void OnGetContentRect(ActionMode mode, View view, Rect outRect) { }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>No soft keyboard is ever shown here, so there is none to hide: false, as Android says then.</summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}
