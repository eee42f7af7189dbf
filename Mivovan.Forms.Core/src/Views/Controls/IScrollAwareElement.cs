/*
 * Contract that pairs three scroll events with Raise methods, so code outside the implementer can
 * fire them. RaiseOnScroll passes a delta and the current Y position.
 */
using System;

namespace Mivovan.Forms.Core.Views.Controls
{
    public interface IScrollAwareElement
    {
        event EventHandler OnStartScroll;

        event EventHandler OnStopScroll;

        event EventHandler<ControlScrollEventArgs> OnScroll;

        void RaiseOnScroll(float delta, float currentY);

        void RaiseOnStartScroll();

        void RaiseOnStopScroll();
    }
}
