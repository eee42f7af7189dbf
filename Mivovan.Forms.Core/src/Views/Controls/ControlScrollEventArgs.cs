/*
 * Event data for a scroll step: a float Delta and the vertical position CurrentY.
 */
using System;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class ControlScrollEventArgs : EventArgs
    {
        public float Delta { get; set; }

        public float CurrentY { get; set; }

        public ControlScrollEventArgs(float delta, float currentY)
        {
            Delta = delta;

            CurrentY = currentY;
        }
    }
}
