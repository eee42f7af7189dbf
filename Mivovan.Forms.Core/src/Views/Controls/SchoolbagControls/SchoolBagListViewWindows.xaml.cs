/*
 * A Grid whose content InitializeComponent builds from its XAML markup.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls.SchoolbagControls
{
	public partial class SchoolBagListViewWindows : Grid
	{
		public SchoolBagListViewWindows()
		{
			InitializeComponent();
		}
	}
}
