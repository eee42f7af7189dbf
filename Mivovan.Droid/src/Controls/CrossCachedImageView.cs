/*
 * Renders a cached image element as a native Android ImageView and loads its picture with Glide.
 * The resolver hands a parent CrossCachedImage a Forms view that this renderer draws. On each
 * attach the renderer makes sure an ImageView exists, stretches it to fill, and loads the image
 * from the element's Container. Later changes to the Source property reload the image through the
 * same loading path.
 */
using System;
using System.ComponentModel;

using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;

using Mivovan.Forms.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using ALayout = Android.Views.View.MeasureSpec;
using Com.Bumptech.Glide;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Mivovan.Forms.Core.Views.Controls.CrossCachedImageView), typeof(Mivovan.Droid.Controls.CrossCachedImageRenderer))]

namespace Mivovan.Droid.Controls
{
    /// <summary>
    /// Native implementation of CachedImage for android.
    /// </summary>
    public class CrossCachedImageViewResolver : ICrossCachedImage
    {
        /// <summary>
        /// Builds a new view around the given parent on every call; no instance is kept or reused.
        /// </summary>
        public Xamarin.Forms.View GetImageView(CrossCachedImage parent)
        {
            var ret = new CrossCachedImageView(parent);

            return ret;
        }
    }

    public class CrossCachedImageRenderer : Xamarin.Forms.Platform.Android.AppCompat.ViewRenderer<CrossCachedImageView, ImageView>
    {
        private static ImageView.ScaleType s_fill;
        private static ImageView.ScaleType s_aspectFill;
        private static ImageView.ScaleType s_aspectFit;

        protected override ImageView CreateNativeControl()
        {
            return new ImageView(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CrossCachedImageView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement is null)
            {
                return;
            }

            // An existing native control is kept when the element is swapped, so only the first
            // attach creates the ImageView.
            if (Control == null)
            {
                SetNativeControl(CreateNativeControl());
            }

            // The scale type is always Fill, which stretches the image to the view bounds and
            // ignores its aspect ratio.
            Control.SetScaleType(ToScaleType(Aspect.Fill));
            LoadImageFromElementIntoControl();
        }

        protected override void OnElementPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only Source changes reload the image; a change to the placeholder alone leaves the
            // current image in place.
            if (e.PropertyName == CrossCachedImage.SourceProperty.PropertyName)
            {
                LoadImageFromElementIntoControl();
            }
        }

        /// <summary>
        /// If the container's PlaceHolder names a drawable resource, the source is loaded remotely
        /// through Glide with that placeholder; otherwise the source is treated as a local drawable
        /// name.
        /// </summary>
        void LoadImageFromElementIntoControl()
        {
            int resID = Resources.GetIdentifier(Element.Container.PlaceHolder, "drawable", Context.PackageName);
            Drawable drawable;
            // GetIdentifier returns 0 when no drawable has that name, so a positive id means the
            // placeholder resource exists.
            if (resID > 0)
            {
                drawable = Resources.GetDrawable(resID);

                // Glide decodes at a fixed 154 by 218 pixels, at low priority and without a fade,
                // showing the placeholder until the load completes.
                Glide.With(Context)
                .Load(Element.Container.Source)
                .Placeholder(drawable)
                .Override(154, 218)
                .Priority(Com.Bumptech.Glide.Priority.Low)
                .DontAnimate()
                .Into(Control);
            }
            else
            {
                // Strips .png and .jpg so a file name can be matched to a drawable resource name;
                // an unknown name yields id 0.
                int resID2 = Resources.GetIdentifier(Element.Container.Source.Replace(".png", "").Replace(".jpg", ""), "drawable", Context.PackageName);

                // The id is boxed to a Java object so Glide treats it as a resource id rather than
                // a path or URL.
                Glide.With(Context)
                .Load((Java.Lang.Object)resID2)
                .Priority(Com.Bumptech.Glide.Priority.Low)
                .DontAnimate()
                .Into(Control);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Anything other than AspectFill or Fill, including AspectFit, maps to FitCenter.
        /// </summary>
        private static ImageView.ScaleType ToScaleType(Aspect aspect)
        {
            switch (aspect)
            {
                case Aspect.AspectFill:
                    // Scale types are cached lazily in static fields and reused by all renderers.
                    return s_aspectFill ?? (s_aspectFill = ImageView.ScaleType.CenterCrop);

                case Aspect.Fill:
                    return s_fill ?? (s_fill = ImageView.ScaleType.FitXy);

                default:
                    return s_aspectFit ?? (s_aspectFit = ImageView.ScaleType.FitCenter);
            }
        }
    }

}
