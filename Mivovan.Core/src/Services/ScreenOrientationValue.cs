/*
 * Screen orientation settings: landscape, portrait, or follow the sensor.
 */
namespace Mivovan.Core.Services
{
    public enum ScreenOrientationValue
    {
        Landscape,
        Portrait,
        Sensor
    }
}
