/*
 * Holds a SettingsEntity and declares asynchronous saving and loading of it.
 */
using System.Threading.Tasks;

namespace Mivovan.Core.Models.Interfaces
{
    public interface IAppSettings
    {
        SettingsEntity Settings { get; set; }
        Task SaveSettings();
        Task LoadSettings();
    }
}
