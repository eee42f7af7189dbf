// Stand-in for the renderer base classes of the Xamarin.Forms Android platform (ViewRenderer,
// AppCompat.ViewRenderer, LabelRenderer, EntryRenderer, ScrollViewRenderer, IVisualElementRenderer
// and the element-changed arguments). A renderer holds its Forms element and a native stand-in
// view; it draws nothing. Nothing creates renderers unless the app asks for one.
using System;
using System.ComponentModel;
using AView = global::Android.Views.View;
using AViewGroup = global::Android.Views.ViewGroup;
using AContext = global::Android.Content.Context;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        AViewGroup ViewGroup { get; }

        void SetElement(VisualElement element);

        void UpdateLayout();
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement) { }
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(AContext context) : base(context) { }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AViewGroup ViewGroup => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChangedHandler;
            Element = (TElement)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChangedHandler;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        private void OnElementPropertyChangedHandler(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        /// <summary>Gives the native view the element's bounds in pixels.</summary>
        public void UpdateLayout()
        {
            if (Element == null)
                return;
            var bounds = Element.Bounds;
            Layout(0, 0, (int)Context.ToPixels(bounds.Width), (int)Context.ToPixels(bounds.Height));
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
                Element.PropertyChanged -= OnElementPropertyChangedHandler;
            base.Dispose(disposing);
        }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
        public ViewRenderer() : this(Forms.Context) { }

        public ViewRenderer(AContext context) : base(context) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            if (control != null)
                AddView(control);
        }

        protected virtual TNativeView CreateNativeControl() => default;
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use LabelRenderer(Context) instead.")]
        public LabelRenderer() { }

        public LabelRenderer(AContext context) : base(context) { }

        protected override global::Android.Widget.TextView CreateNativeControl() => new global::Android.Widget.TextView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(CreateNativeControl());
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName)
                UpdateText();
        }

        private void UpdateText() =>
            Control.SetText(new Java.Lang.String(Element.Text), global::Android.Widget.TextView.BufferType.Normal);
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use EntryRenderer(Context) instead.")]
        public EntryRenderer() { }

        public EntryRenderer(AContext context) : base(context) { }

        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(CreateNativeControl());
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Entry.TextProperty.PropertyName)
                UpdateText();
        }

        private void UpdateText() =>
            Control.SetText(new Java.Lang.String(Element.Text), global::Android.Widget.TextView.BufferType.Editable);
    }

    /// <summary>A scrolling container (NestedScrollView on Android) for a ScrollView.</summary>
    public class ScrollViewRenderer : AViewGroup, IVisualElementRenderer
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use ScrollViewRenderer(Context) instead.")]
        public ScrollViewRenderer() : this(Forms.Context) { }

        public ScrollViewRenderer(AContext context) : base(context) { }

        public VisualElement Element { get; private set; }

        public AViewGroup ViewGroup => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new VisualElementChangedEventArgs(old, element));
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e) { }

        public void UpdateLayout()
        {
            if (Element == null)
                return;
            Layout(0, 0, (int)Context.ToPixels(Element.Bounds.Width), (int)Context.ToPixels(Element.Bounds.Height));
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class ViewRenderer<TView, TNativeView> : Xamarin.Forms.Platform.Android.ViewRenderer<TView, TNativeView>
        where TView : View where TNativeView : global::Android.Views.View
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
        public ViewRenderer() { }

        public ViewRenderer(global::Android.Content.Context context) : base(context) { }
    }
}
