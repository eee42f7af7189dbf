/*
 * Spins ImageView while the control is visible: when IsVisible turns true, a background loop
 * rotates it 360 degrees over one second and snaps it back, until IsVisible is false.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public partial class GifControl : ContentView
    {
        /// <summary>
        /// Stops a second loop from starting if the control is shown again before the running one
        /// ends.
        /// </summary>
        private bool started = false;

        public GifControl()
        {
            InitializeComponent();
            PropertyChanged += Handle_PropertyChanged;
        }

        private void Handle_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == IsVisibleProperty.PropertyName && IsVisible && !started)
            {
                started = true;
                Task.Factory.StartNew(async() =>
                {
                    while (IsVisible)
					{
				        await ImageView.RotateTo(360, 1000);
                        // Without this, the next RotateTo(360) would start at 360 and not move.
                        await ImageView.RotateTo(0, 0); // Reset rotation to zero
                    }

                    started = false;
                });
            }
        }
    }
}
