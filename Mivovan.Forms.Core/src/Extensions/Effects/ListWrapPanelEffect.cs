/*
 * Routing effect whose platform implementation is looked up by the ID Mivovan.ListWrapPanelEffect.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Extensions.Effects
{
    public class ListWrapPanelEffect : RoutingEffect
    {
        public ListWrapPanelEffect()
            : base("Mivovan.ListWrapPanelEffect")
        {
        }
    }
}
