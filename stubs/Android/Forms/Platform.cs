// Stand-in for Xamarin.Forms.Platform.Android.Platform's renderer lookup: the renderer attached to
// an element (an element with one has its platform view, so Forms measures and lays it out), and a
// new one for an element (the one registered with [assembly: ExportRenderer] for its type, else a
// plain default), given the element.
using AContext = global::Android.Content.Context;

namespace Xamarin.Forms.Platform.Android
{
    public static class Platform
    {
        private static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), default(IVisualElementRenderer),
                propertyChanged: (bindable, oldValue, newValue) => ((VisualElement)bindable).IsPlatformEnabled = newValue != null);

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) =>
            (IVisualElementRenderer)bindable.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) =>
            bindable.SetValue(RendererProperty, value);

        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, AContext context)
        {
            var renderer = Internals.Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context)
                ?? new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }

        private sealed class DefaultRenderer : VisualElementRenderer<VisualElement>
        {
            public DefaultRenderer(AContext context) : base(context) { }
        }
    }
}
