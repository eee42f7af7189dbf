using Mivovan.Core.Services.Settings;

namespace Mivovan.Droid.Services
{
    /// <summary>
    /// The user agreement's location on Android; none is known to the app, so the default (empty)
    /// path of AgreementSource stands.
    /// </summary>
    public class AgreementSourceDroid : AgreementSource
    {
    }
}
