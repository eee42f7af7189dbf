/*
 * Page whose constructor only loads its XAML markup, so its content and behavior come from that
 * markup and BaseContentPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Mivovan.Forms.Core.DIContainer;
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.Forms.Core.Views.Converters;

using Mivovan.ViewModels.PageViewModel;

namespace Mivovan.Forms.Core.Views.Pages
{
	public partial class ContextMenuPage : BaseContentPage
	{
		public ContextMenuPage ()
		{
			InitializeComponent ();
		}
	}
}
