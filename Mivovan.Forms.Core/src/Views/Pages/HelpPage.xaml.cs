/*
 * Code-behind for a page that loads its XAML layout; Clear runs the base page cleanup first, then
 * clears WebViewControl.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.Pages
{
    public partial class HelpPage : BaseContentPage
    {
        public HelpPage()
        {
            InitializeComponent();
        }

        public override async Task Clear()
        {
            await base.Clear();
            // The null-conditional call skips this step when WebViewControl is null.
            WebViewControl?.Clear();
        }
    }
}
