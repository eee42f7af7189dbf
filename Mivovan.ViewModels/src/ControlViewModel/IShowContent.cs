/*
 * Exposes a settable Show flag plus an event that reports its boolean changes.
 */
using System;

namespace Mivovan.ViewModels.ControlViewModel
{
    public interface IShowContent
    {
        bool Show
        {
            get;
            set;
        }
       
        event EventHandler<bool> ShowStateChanged;
    }
}
