// Stand-in for Android.Widget (Mono.Android): ImageView, TextView/EditText and RelativeLayout as
// plain views that keep what is set on them (a text view measures its text by estimate); nothing is drawn.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// ImageView only records its drawable and scale type; nothing is drawn, so neither changes
    /// what is measured or shown.
    /// </summary>
    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        internal Drawable Drawable { get; set; }

        internal ScaleType CurrentScaleType { get; private set; } = ScaleType.FitCenter;

        public void SetScaleType(ScaleType scaleType) => CurrentScaleType = scaleType;

        public void SetImageResource(int resId) => Drawable = Resources.GetDrawable(resId);

        /// <summary>Java's ImageView.ScaleType enum, bound as a class.</summary>
        public sealed class ScaleType : Java.Lang.Object
        {
            private readonly string _name;

            private ScaleType(string name) { _name = name; }

            /// <summary>
            /// Only three scale types exist in this stub, while Android's enum also has Center,
            /// CenterInside, FitStart, FitEnd and Matrix.
            /// </summary>
            public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");
            public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
            public static ScaleType FitXy { get; } = new ScaleType("FIT_XY");

            public override string ToString() => _name;
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        internal string Text { get; private set; } = "";

        internal Color HintTextColor { get; private set; }

        public Typeface Typeface { get; set; }

        /// <summary>In scaled pixels.</summary>
        public float TextSize { get; set; } = 14f;

        public void SetText(Java.Lang.ICharSequence text, BufferType type) => Text = text?.ToString() ?? "";

        public void SetHintTextColor(Color color) => HintTextColor = color;

        /// <summary>Nothing is drawn: the text's size is estimated from its length and text size, wrapped to the width it may take.</summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var density = Resources.DisplayMetrics.Density;
            var width = (int)Math.Ceiling(Math.Max(1, Text.Length) * TextSize * 0.55 * density) + PaddingLeft + PaddingRight;
            if (MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Exactly ||
                MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.AtMost && width > MeasureSpec.GetSize(widthMeasureSpec))
                width = MeasureSpec.GetSize(widthMeasureSpec);
            var lines = (int)Math.Ceiling(Math.Max(1, Text.Length) * TextSize * 0.55 * density / Math.Max(1, width - PaddingLeft - PaddingRight));
            var height = (int)Math.Ceiling(lines * TextSize * 1.2 * density) + PaddingTop + PaddingBottom;
            if (MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.Exactly ||
                MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.AtMost && height > MeasureSpec.GetSize(heightMeasureSpec))
                height = MeasureSpec.GetSize(heightMeasureSpec);
            SetMeasuredDimension(width, height);
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        /// <summary>
        /// Children are never positioned in this stub, unlike Android's RelativeLayout, which
        /// places each child by its layout rules.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
    }
}
