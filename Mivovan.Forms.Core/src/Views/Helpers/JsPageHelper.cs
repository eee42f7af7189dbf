/*
 * Raises CurrentPageChanged with a page number, using this helper as sender; with no subscribers
 * nothing happens.
 */
using System;

namespace Mivovan.Forms.Core.Views.Helpers
{
    public class JsPageHelper
    {
        public event EventHandler<int> CurrentPageChanged;

        public virtual void OnCurrentPageChanged(int e)
        {
            this.CurrentPageChanged?.Invoke(this, e);
        }
    }
}
