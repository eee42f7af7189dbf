/*
 * Reports the app version in plain and dotted forms, along with device model, architecture, OS
 * version and a user-agent fragment.
 */
namespace Mivovan.Core.Services.Settings
{
    public interface IAppVersion
    {
        string GetApplicationVersion();
        string GetApplicationVersionWithDot();
        string GetDeviceModel();
        string GetArchitecture();
        string GetOsVersion();
        string GetUserAgentSubstring();
    }
}
