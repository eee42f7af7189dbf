/*
 * Event bus message identifying an item by Udid and Nomenklatura and giving its ShowcaseState.
 */
using Mivovan.Core.Models.DataBaseEntity;

namespace Mivovan.ViewModels.EventBus.Messages
{
    public class CatalogsItemUpdateMessage
    {
        public string Udid { get; set; }
        public ShowcaseState State { get; set; }
        public string Nomenklatura { get; set; }
    }
}
