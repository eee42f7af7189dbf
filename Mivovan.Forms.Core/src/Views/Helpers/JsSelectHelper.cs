/*
 * Raises TextSelected with the selected text, dropping null, empty and whitespace-only selections
 * so subscribers only get real text.
 */
using System;

namespace Mivovan.Forms.Core.Views.Helpers
{
    public class JsSelectHelper
    {
        public event EventHandler<string> TextSelected;

        public virtual void OnSelectedText(string e)
        {
            if (string.IsNullOrWhiteSpace(e)) 
            {
                return;
            }

            this.TextSelected?.Invoke(this, e);
        }
    }
}
