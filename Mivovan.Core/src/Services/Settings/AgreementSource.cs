/*
 * Base for agreement sources; SourcePath yields an empty string unless a subclass overrides it.
 */
namespace Mivovan.Core.Services.Settings
{
	public abstract class AgreementSource : IAgreementSource
    {
        public AgreementSource()
        {
        }

        public virtual string SourcePath()
        {
            return string.Empty;
        }
    }
}
