/*
 * Code-behind for a toolbar view whose layout comes from its XAML.
 */
using Mivovan.Forms.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.ToolbarControls
{
    public partial class DebugToolbarView : ContentView
    {
        /// <summary>
        /// InitializeComponent must run first so the XAML-defined children exist before any code
        /// uses them.
        /// </summary>
        public DebugToolbarView()
        {
            InitializeComponent();
        }
    }
}
