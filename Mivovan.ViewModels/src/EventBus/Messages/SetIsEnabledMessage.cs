/*
 * Empty event bus message; subscribers react to its type only.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
   public class SetIsEnabledMessage
   {
   }
}
