/*
 * Draws a Forms ActionIcon on Android as a RelativeLayout holding an ImageView whose drawable
 * follows the element's BookStatus. OnElementChanged builds a fresh layout and icon view for each
 * new element and sets the first icon. After that, only changes to the State property re-run
 * SetStateIcon. A nested ProgressBarView can paint a circular progress arc from the element's
 * ProgressBarWidth and ProgressColor. SetStateIcon resets that arc to zero for the downloading
 * state and for the default case.
 */
using System;

using Android.Content;

using Android.Graphics;

using Android.Views;

using Xamarin.Forms.Platform.Android;

using Mivovan.Droid.Extensions;

using Mivovan.Forms.Core.Views.Controls;


using Android.Widget;
using Mivovan.Core.Models;

using AView = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Mivovan.Forms.Core.Views.Controls.ActionIcon), typeof(Mivovan.Droid.Controls.ActionIconRenderer))]

namespace Mivovan.Droid.Controls
{
    /// <summary>
    /// Native android ActionIcon renderer implementation.
    /// </summary>
    public class ActionIconRenderer : Xamarin.Forms.Platform.Android.AppCompat.ViewRenderer<ActionIcon, RelativeLayout>
    {
        ProgressBarView progressBarView;
        ImageView iconView;

        /// <summary>
        /// OnElementChanged calls this for each new element, so every element gets its own empty
        /// RelativeLayout.
        /// </summary>
        protected override RelativeLayout CreateNativeControl()
        {
            return new RelativeLayout(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ActionIcon> e)
        {
            base.OnElementChanged(e);

            var oldElement = e.OldElement;

            // A null new element means the renderer is being detached, so no native views are
            // built.
            if (e.NewElement == null)
            {
                return;
            }

            SetNativeControl(CreateNativeControl());

            SetupIconView();
        }

        protected override void OnElementPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only State changes are handled here; ProgressBarView reads its width and color from
            // the element each time it paints.
            if (e.PropertyName == ActionIcon.StateProperty.PropertyName)
            {
                SetStateIcon(Element.State);
            }
        }

        /// <summary>
        /// Builds a full-size ProgressBarView bound to the element and adds it to the layout; until
        /// this runs, progressBarView stays null and SetProgress does nothing.
        /// </summary>
        private void SetupProgressBar()
        {
            progressBarView = new ProgressBarView(Control.Context, Element);
            progressBarView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent);

            progressBarView.Visibility = ViewStates.Visible;
            Control.AddView(progressBarView);
        }

        /// <summary>
        /// Creates and sets up an image view that will display the ActionIcon's icon. 
        /// </summary>
        private void SetupIconView()
        {
            iconView = new ImageView(Control.Context);
            iconView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent);

            iconView.Visibility = ViewStates.Visible;

            // Set initial source, further updated are made on record state changes.
            SetStateIcon(Element.State);

            // The icon view is added after its drawable is set; every child fills the whole
            // layout, so later children draw on top of earlier ones.
            Control.AddView(iconView);
        }

        /// <summary>
        /// Redraws the ProgressBarView with a progress according to the 
        /// current value of the Progress property.
        /// </summary>
        private void SetProgress(double progress)
        {
            if (progressBarView != null)
            {
                // Converts a 0–1 fraction to a whole percent, truncating: 0.257 gives 25, which
                // ProgressBarView draws as a 90-degree arc.
                progressBarView.SetProgress((int)(progress * 100));
            }
        }

        /// <summary>
        /// Sets the icon image of the action icon based on the visual state. 
        /// </summary>
        private void SetStateIcon(BookStatus status)
        {
            // Returns early before SetupIconView has created the view, so State changes that
            // arrive first are dropped until setup reads Element.State.
            if (iconView is null)
            {
                return;
            }

            try
            {
                // ReadyForOpen, Update, Pause and Error show record_download; NotReady and
                // Archived show record_favorite; WaitingForDownload shows record_downloading; any
                // other status shows record_play.
                switch (status)
                {
                    case BookStatus.ReadyForOpen:
                        iconView.SetImageResource(Resource.Drawable.record_download);
                        break;

                    case BookStatus.WaitingForDownload:
                        iconView.SetImageResource(Resource.Drawable.record_downloading);
                        // Entering the waiting state restarts the arc from empty.
                        SetProgress(0);
                        break;

                    case BookStatus.NotReady:
                        iconView.SetImageResource(Resource.Drawable.record_favorite);
                        break;

                    case BookStatus.Update:
                    case BookStatus.Pause:
                        iconView.SetImageResource(Resource.Drawable.record_download);
                        break;

                    case BookStatus.Error:
                        iconView.SetImageResource(Resource.Drawable.record_download);
                        break;

                    case BookStatus.Archived:
                        iconView.SetImageResource(Resource.Drawable.record_favorite);
                        break;

                    default:
                        iconView.SetImageResource(Resource.Drawable.record_play);
                        SetProgress(0);
                        break;
                }
            }
            catch (ObjectDisposedException ex)
            {
            }
        }

        class ProgressBarView : AView
        {
            int progress;
            readonly ActionIcon element;
            public ProgressBarView(Context context, ActionIcon element) : base(context)
            {
                this.element = element;
            }

            /// <summary>
            /// Requests a redraw once attached so the current progress is painted.
            /// </summary>
            protected override void OnAttachedToWindow()
            {
                base.OnAttachedToWindow();
                Invalidate();
            }

            protected override void OnDraw(Canvas canvas)
            {
                base.OnDraw(canvas);

                Paint paint = GetPaint();

                // Half the stroke width insets the arc's bounds so the stroke, centred on the
                // path, stays inside the view: with a 6 px stroke the oval runs from 3 to Width −
                // 3.
                float strokeWidth = paint.StrokeWidth / 2;
                // Starts at −90 degrees (twelve o'clock) and sweeps clockwise by progress × 3.6
                // degrees, so 100 fills the full 360. Passing false for useCenter draws an open
                // arc rather than a pie wedge.
                canvas.DrawArc(new RectF(strokeWidth, strokeWidth, Width - strokeWidth, Height - strokeWidth),
                    -90,
                    progress * 3.6f,
                    false,
                    paint);
            }

            public void SetProgress(int progress)
            {
                try
                {
                    this.progress = progress;
                    Invalidate();
                }
                catch (ObjectDisposedException ex)
                {
                }
            }

            private Paint GetPaint()
            {
                // ProgressBarWidth is converted from Forms units to pixels and truncated, falling
                // back to 1 unit when there is no element; the color falls back to the default
                // Forms color.
                Paint paint = new Paint
                {
                    StrokeWidth = (int)Context.ToPixels(element?.ProgressBarWidth ?? 1),
                    Color = (element?.ProgressColor ?? default(Xamarin.Forms.Color)).ToAndroid(),
                    AntiAlias = true,
                };
                paint.SetStyle(Paint.Style.Stroke);
                // Round caps give both ends of the arc rounded tips.
                paint.StrokeCap = Paint.Cap.Round;
                return paint;
            }
        }
    }
}
