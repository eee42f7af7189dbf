/*
 * Forces landscape or allows both orientations.
 */
namespace Mivovan.Core.Services
{
    public interface IOrientationHandler
    {
        void ForceLandscape();
        void ForceBoth();
    }
}
