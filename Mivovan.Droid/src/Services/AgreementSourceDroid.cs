using Mivovan.Core.Services.Settings;

namespace Mivovan.Droid.Services
{
    /// <summary>
    /// The user agreement ships as an asset of the app.
    /// </summary>
    public class AgreementSourceDroid : AgreementSource
    {
        public override string SourcePath()
        {
            return "file:///android_asset/agreement.html";
        }
    }
}
