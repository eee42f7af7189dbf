// Stand-in for the renderer base classes of the Xamarin.Forms Android platform (ViewRenderer,
// AppCompat.ViewRenderer, LabelRenderer, EntryRenderer, ScrollViewRenderer, IVisualElementRenderer,
// the element-changed arguments, PlatformEffect and the packager that gives an element's children
// their renderers). A renderer holds its Forms element and a native stand-in view; it draws nothing.
// As on Android, a renderer makes the renderers of its element's children (and of children added
// later) and disposes those of children that leave; it is its element's effect control provider,
// so the element's platform effects get their container and control and are attached.
using System;
using System.ComponentModel;
using AView = global::Android.Views.View;
using AViewGroup = global::Android.Views.ViewGroup;
using AContext = global::Android.Content.Context;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// A renderer's life runs through SetElement. It moves its property-change handler from the old
    /// element to the new one, then calls OnElementChanged, where the label and entry renderers
    /// create their native view once and copy the text into it. It then has the packager render the
    /// logical children and becomes the element's effect control provider. When X, Y, Width or
    /// Height changes, UpdateLayout converts the element's bounds to pixels through the context and
    /// lays out the view, and ViewRenderer stretches its control over itself. On Dispose the
    /// renderer unhooks the element and releases that element's provider and renderer slots if it
    /// still holds them. It then leaves its parent view.
    /// </summary>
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

    /// <summary>The platform's side of an effect: its container is the renderer, its control the native view.</summary>
    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView> { }

    public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        private VisualElementPackager _packager;
        private bool _disposed;

        protected VisualElementRenderer(AContext context) : base(context) { }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AViewGroup ViewGroup => this;

        /// <summary>The native view an effect works on: the renderer itself, or its control.</summary>
        internal virtual AView EffectControl => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChangedHandler;
            Element = (TElement)element;
            if (Element != null)
            {
                Element.PropertyChanged += OnElementPropertyChangedHandler;
                _packager = _packager ?? new VisualElementPackager(this);
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
            _packager?.Load();
            if (old != null && old.EffectControlProvider == this)
                old.EffectControlProvider = null;
            if (Element != null)
                Element.EffectControlProvider = this;
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(EffectControl);
            }
        }

        private void OnElementPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            OnElementPropertyChanged(sender, e);
            if (e.PropertyName == VisualElement.XProperty.PropertyName || e.PropertyName == VisualElement.YProperty.PropertyName ||
                e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName)
                UpdateLayout();
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        /// <summary>Gives the native view the element's bounds in pixels.</summary>
        public void UpdateLayout()
        {
            if (Element == null)
                return;
            var bounds = Element.Bounds;
            Layout((int)Context.ToPixels(bounds.X), (int)Context.ToPixels(bounds.Y), (int)Context.ToPixels(bounds.Right), (int)Context.ToPixels(bounds.Bottom));
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                _packager?.Dispose();
                if (Element != null)
                {
                    Element.PropertyChanged -= OnElementPropertyChangedHandler;
                    // The element's effects are detached.
                    if (Element.EffectControlProvider == this)
                        Element.EffectControlProvider = null;
                    if (Platform.GetRenderer(Element) == this)
                        Platform.SetRenderer(Element, null);
                }
                RemoveFromParent();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Gives each child of a renderer's element (a VisualElement among its logical children) a
    /// renderer of its own, laid into the renderer's view; a child that leaves has its renderer
    /// disposed.
    /// </summary>
    internal sealed class VisualElementPackager : IDisposable
    {
        private readonly IVisualElementRenderer _renderer;
        private VisualElement _element;

        public VisualElementPackager(IVisualElementRenderer renderer) { _renderer = renderer; }

        public void Load()
        {
            if (_element == _renderer.Element)
                return;
            Unload();
            _element = _renderer.Element;
            if (_element == null)
                return;
            _element.ChildAdded += OnChildAdded;
            _element.ChildRemoved += OnChildRemoved;
            foreach (var child in ((IElementController)_element).LogicalChildren)
                AddChild(child);
        }

        private void OnChildAdded(object sender, ElementEventArgs e) => AddChild(e.Element);

        private void OnChildRemoved(object sender, ElementEventArgs e) => RemoveChild(e.Element);

        private void AddChild(Element child)
        {
            if (!(child is VisualElement view) || Platform.GetRenderer(view) != null)
                return;
            var renderer = Platform.CreateRendererWithContext(view, _renderer.ViewGroup.Context);
            Platform.SetRenderer(view, renderer);
            _renderer.ViewGroup.AddView(renderer.ViewGroup);
        }

        private static void RemoveChild(Element child)
        {
            if (child is VisualElement view)
                Platform.GetRenderer(view)?.Dispose();
        }

        private void Unload()
        {
            if (_element == null)
                return;
            _element.ChildAdded -= OnChildAdded;
            _element.ChildRemoved -= OnChildRemoved;
            foreach (var child in ((IElementController)_element).LogicalChildren)
                RemoveChild(child);
            _element = null;
        }

        public void Dispose() => Unload();
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
        public ViewRenderer() : this(Forms.Context) { }

        public ViewRenderer(AContext context) : base(context) { }

        public TNativeView Control { get; private set; }

        internal override AView EffectControl => (AView)Control ?? this;

        protected void SetNativeControl(TNativeView control)
        {
            Control?.RemoveFromParent();
            Control = control;
            if (control != null)
                AddView(control);
        }

        /// <summary>The native view is laid out over the whole renderer.</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b) => Control?.Layout(0, 0, r - l, b - t);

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

        private void UpdateText()
        {
            Control.TextSize = (float)Element.FontSize;
            Control.SetText(new Java.Lang.String(Element.Text), global::Android.Widget.TextView.BufferType.Normal);
        }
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
    public class ScrollViewRenderer : VisualElementRenderer<VisualElement>
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use ScrollViewRenderer(Context) instead.")]
        public ScrollViewRenderer() : this(Forms.Context) { }

        public ScrollViewRenderer(AContext context) : base(context) { }

        /// <summary>
        /// In this stub the renderer is a plain view group, so nothing scrolls; the real
        /// ScrollViewRenderer is a NestedScrollView.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<VisualElement> e) =>
            OnElementChanged(new VisualElementChangedEventArgs(e.OldElement, e.NewElement));

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e) { }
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
