/*
 * Caches display metrics for the root page, read from DisplayMetric once at type initialization
 * and shared by all instances.
 */
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.ViewModels;
using Mivovan.ViewModels.EventBus;
using Xamarin.Forms;
using Mivovan.Core.Services.Helper;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views
{
	public partial class RootPageView : ContentPage, IEventBusSubscriber
	{
        #region Fields

	    private static bool _isSmallDisplay = DisplayMetric.IsSmallDisplay;

        private static double _DisplayInches = DisplayMetric.Inches;

        #endregion
    }
}
