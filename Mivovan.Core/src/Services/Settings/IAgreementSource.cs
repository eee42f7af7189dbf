/*
 * Declares a contract whose implementers return a single string through SourcePath.
 */
namespace Mivovan.Core.Services.Settings {
	public interface IAgreementSource {
		string SourcePath();
	}
}
