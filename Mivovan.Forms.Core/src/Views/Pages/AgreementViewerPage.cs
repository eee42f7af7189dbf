/*
 * Page built from its XAML markup; its Clear override adds clearing the embedded web view to the
 * base page's cleanup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

using Mivovan.ViewModels.PageViewModel;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.Forms.Core.Views.Controls;

namespace Mivovan.Forms.Core.Views.Pages
{
	public partial class AgreementViewerPage :  BaseContentPage
	{
		public AgreementViewerPage ()
		{
			InitializeComponent ();
		}

		#region IBaseContentPage

		public override async Task Clear ()
		{
			await base.Clear ();
			// Runs after the base cleanup finishes; the null-conditional skips the web view when
			// WebViewControl is null.
			WebViewControl?.Clear ();
		}

		#endregion
	}
}
