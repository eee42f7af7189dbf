using System;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Models;
using Xamarin.Forms;
using Size = Xamarin.Forms.Size;

namespace Mivovan.Forms.Core.Services
{
    #region Public Properties

    /// <summary>
    /// Получить размер и разрешение экрана, текущей ориентации
    /// </summary>
    public static class UIHelper
    {

        private static Size _pixelScreenSize;
        private static Size _densityPixelScreenSize;
        private static double _inchScreenSize;
        private static double _dPI;
        private static double _densityFactor;

        /// <summary>
        /// Размер экрана в пикселях
        /// </summary>
        public static Size PixelScreenSize { get { return _pixelScreenSize; } }

        /// <summary>
        /// Размер экрана в  density-независимых пикселах
        /// </summary>
        public static Size DensityPixelScreenSize { get { return _densityPixelScreenSize; } }

        /// <summary>
        /// Диагональ экрана в дюймах
        /// </summary>
        public static double InchScreenSize { get { return _inchScreenSize; } }

        /// <summary>
        ///  density-независимых пикселов на дюйм
        /// </summary>
        public static double DPI { get { return _dPI; } }

        /// <summary>
        /// Коэффициент плотности
        /// </summary>
        public static double DensityFactor { get { return _densityFactor; } }

        /// <summary>
        ///  Устанавливаем линковку из нативных частей
        /// </summary>
        /// <param name="pixelScreenSize">Размер пикселей на экране</param>
        /// <param name="densityPixelScreenSize">Размер density-независимых пикселей на экране</param>
        /// <param name="inchScreenSize">Диагональ экрана в дюймах</param>
        /// <param name="dPI">density-независимых пикселей на дюйм</param>
        /// <param name="densityFactor">Коэффициент плотности</param>
        public static void SetDisplayMetrics(Size pixelScreenSize, Size densityPixelScreenSize, double inchScreenSize, double dPI, double densityFactor)
        {
            // Values are stored as given with no checks; every getter returns default zero sizes
            // and zeros until the native side calls this once.
            _pixelScreenSize = pixelScreenSize;
            _densityPixelScreenSize = densityPixelScreenSize;
            _inchScreenSize = inchScreenSize;
            _dPI = dPI;
            _densityFactor = densityFactor;
        }

        /// <summary>
        /// Получает длину и ширину элемента относительно координат от RootView (экрана до тулбара)
        /// </summary>
        public static Rectangle GetBoundFromRootView(this VisualElement view)
        {
            var rootViewBounds = view.Bounds;
            double left = rootViewBounds.Left;
            double top = rootViewBounds.Top;
            double width = rootViewBounds.Width;
            double height = rootViewBounds.Height;

            // Walks up while each parent is a VisualElement; the cast in the step ends the walk at
            // the first non-visual parent, such as an Application.
            for (var parent = view.Parent; parent != null; parent = parent.Parent as VisualElement)
            {
                var visualElement = parent as VisualElement;
                if (visualElement != null)
                {
                    left += visualElement.X;
                    top += visualElement.Y;
                }

                var scrollView = parent as ScrollView;
                if (scrollView != null)
                {
                    // A ScrollView parent shifts its content by the scroll offset, so subtracting
                    // it gives the on-screen position rather than the position inside the scrolled
                    // content.
                    top -= scrollView.ScrollY;
                    left -= scrollView.ScrollX;
                }
            }
            // Only the origin is accumulated; width and height stay those of the element itself.
            return new Rectangle(left, top, width, height);
        }

        /// <summary>
        /// Получает длину и ширину элемента относительно координат от текущего View
        /// </summary>
        /// <param name="view">View Элемент</param>
        /// <param name="page">Страница, от какой верхней ViewPage следует отсчитывать</param>
        /// <returns>Координаты </returns>
        public static Rectangle GetBoundFromCurrentView(this VisualElement view, VisualElement page)
        {
            var rootViewBounds = view.Bounds;
            double left = rootViewBounds.Left;
            double top = rootViewBounds.Top;
            double width = rootViewBounds.Width;
            double height = rootViewBounds.Height;

            // Stops before adding the page's own offset, so the result is relative to the page; if
            // the page is never reached, this is the same as GetBoundFromRootView.
            for (Element parent = view.Parent; parent != null && parent.Id != page.Id; parent = parent.Parent as VisualElement)
            {

                var visualElement = parent as VisualElement;
                if (visualElement != null)
                {
                    left += visualElement.X;
                    top += visualElement.Y;
                }
                var scrollView = parent as ScrollView;
                if (scrollView != null)
                {
                    top -= scrollView.ScrollY;
                    left -= scrollView.ScrollX;
                }

            }
            return new Rectangle(left, top, width, height);
        }

        /// <summary>
        /// Получаем корневую View (StackLayout в ContentPage)
        /// </summary>
        public static Rectangle GetRootViewBound(this VisualElement view)
        {
            var rootViewBounds = view.Bounds;
            for (var parent = view.Parent; parent != null; parent = parent.Parent as VisualElement)
            {
                var visualElement = parent as VisualElement;
                if (visualElement != null)
                {
                    // Each step overwrites the value, so the bounds of the outermost visual
                    // ancestor win; with no parent the element's own bounds are returned.
                    rootViewBounds = visualElement.Bounds;
                }
            }
            return rootViewBounds;
        }

        /// <summary>
        /// Получаем первый родительский View Элемент содержищии ContentView ModalView
        /// </summary>
        public static VisualElement GetParentContentPageElement(this VisualElement view)
        {
            var StackLayoutParent = view.Parent;
            Element contentViewModal = StackLayoutParent?.FindByName<ContentView>("ModalView");
            // Climbs until an ancestor has a named element "ModalView" in its name scope.
            while (StackLayoutParent != null && StackLayoutParent.FindByName<ContentView>("ModalView") == null)
            {
                StackLayoutParent = StackLayoutParent.Parent as VisualElement;
                // Holds the found ContentView, or null when the walk runs past the top, so the
                // method returns null when none exists.
                contentViewModal = StackLayoutParent?.FindByName<ContentView>("ModalView");

            }

            // When the direct parent already finds "ModalView", the loop never runs and that
            // ContentView is returned.
            return contentViewModal as VisualElement;
        }


        #endregion

        public enum ScreenOrientation
        {
            Portrait,
            /// <summary>
            /// Album means landscape orientation.
            /// </summary>
            Album,
            /// <summary>
            /// Both means free rotation, neither mode fixed.
            /// </summary>
            Both
        }

        public static ScreenOrientation ScreenOrientationMode { get; set; }
        /// <summary>
        /// Gives the enum member name, e.g. "Portrait", from the current mode.
        /// </summary>
        public static string ScreenOrientationModeName { get { return Enum.GetName(typeof(ScreenOrientation), ScreenOrientationMode); } }

        public static bool IsTopOffset { get; set; }

        public static SetupCollectionResponse SetupCollection { get; set; }
    }
}
