/*
 * Requests screen-orientation changes by sending a message on the event bus, either locked to
 * landscape or following the sensor; whoever subscribes to that message applies the change.
 */
using Mivovan.Core.Services;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;

namespace Mivovan.Droid.Services
{
    public class OrientationService : IOrientationHandler
    {
        private IEventBusManager _busManager;

        public OrientationService(IEventBusManager busManager)
        {
            _busManager = busManager;
        }

        public void ForceLandscape() => _busManager.Send(new ChangeOrientationMessage { Orientation = ScreenOrientationValue.Landscape });

        public void ForceBoth() => _busManager.Send(new ChangeOrientationMessage { Orientation = ScreenOrientationValue.Sensor });
    }
}
