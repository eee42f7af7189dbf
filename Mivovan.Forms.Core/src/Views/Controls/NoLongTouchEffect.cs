/*
 * Subclass of TouchEffect whose empty constructor adds no behaviour of its own.
 */
using Mivovan.Forms.Core.Extensions.Effects;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class NoLongTouchEffect : TouchEffect
    {
        public NoLongTouchEffect()
        {
        }
    }
}
