// Stand-in for Android.Graphics.Drawables (Mono.Android): drawables as plain descriptions (colour,
// layers, gradient, states, a named app resource, an image file); nothing is drawn.
using System.Collections.Generic;

namespace Android.Graphics.Drawables
{
    public enum ShapeType
    {
        Rectangle = 0,
        Oval = 1,
        Line = 2,
        Ring = 3,
    }

    public enum GradientType
    {
        LinearGradient = 0,
        RadialGradient = 1,
        SweepGradient = 2,
    }

    /// <summary>
    /// Drawable here has no bounds, state or draw method, unlike Android's; the subclasses only
    /// record what they are given.
    /// </summary>
    public abstract class Drawable : Java.Lang.Object { }

    /// <summary>A drawable from the app's resources (Resources.GetDrawable).</summary>
    internal sealed class ResourceDrawable : Drawable
    {
        public ResourceDrawable(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }

        public string Name { get; }
    }

    /// <summary>An image file (what Glide loads into a view).</summary>
    internal sealed class FileDrawable : Drawable
    {
        public FileDrawable(string path) { Path = path; }

        public string Path { get; }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }

        internal Color Color { get; }
    }

    public class LayerDrawable : Drawable
    {
        private readonly Drawable[] _layers;
        private readonly int[][] _insets;

        public LayerDrawable(Drawable[] layers)
        {
            _layers = layers;
            _insets = new int[layers.Length][];
        }

        public void SetLayerInset(int index, int l, int t, int r, int b) => _insets[index] = new[] { l, t, r, b };
    }

    public class GradientDrawable : Drawable
    {
        private readonly Orientation _orientation;
        private readonly int[] _colors;
        private ShapeType _shape;
        private GradientType _gradientType;
        private int _strokeWidth;
        private Color _strokeColor;

        public GradientDrawable(Orientation orientation, int[] colors)
        {
            _orientation = orientation;
            _colors = colors;
        }

        public void SetShape(ShapeType shape) => _shape = shape;

        public void SetGradientType(GradientType gradient) => _gradientType = gradient;

        public void SetStroke(int width, Color color)
        {
            _strokeWidth = width;
            _strokeColor = color;
        }

        public enum Orientation
        {
            TopBottom = 0,
            TrBl = 1,
            RightLeft = 2,
            BrTl = 3,
            BottomTop = 4,
            BlTr = 5,
            LeftRight = 6,
            TlBr = 7,
        }
    }

    public class StateListDrawable : Drawable
    {
        private readonly List<KeyValuePair<int[], Drawable>> _states = new List<KeyValuePair<int[], Drawable>>();

        public void AddState(int[] stateSet, Drawable drawable) => _states.Add(new KeyValuePair<int[], Drawable>(stateSet, drawable));
    }
}
