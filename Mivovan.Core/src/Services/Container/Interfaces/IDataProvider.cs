using System.IO;
using Mivovan.Core.Services.Container.Constants;

namespace Mivovan.Core.Services.Container.Interfaces
{
    /// <summary>
    ///  Base interface for all container data providers.
    /// </summary>
    /// <remarks>
    /// This interface uses Initialize/Close pattern, in constructor it can't accept path, so opening 
    /// and closing MUST be in pair.
    /// </remarks>
    public interface IDataProvider
    {
        IEntryInformation[] GetEntryList();
        IEntryInformation AppendEntry(string entryPath);

        void DeleteEntry(IEntryInformation entryInformation);
        /// <summary>
        /// Bundle attributes are keyed by ContainerAttribute and entry attributes by
        /// IEntryInformation; both are raw byte arrays.
        /// </summary>
        void SetBundleAttrubute(ContainerAttribute bundleAttribute, byte[] attributes);
        byte[] GetBundleAttribute(ContainerAttribute bundleAttribute);
        void SetEntryAttributes(IEntryInformation entryInformation, byte[] attrubutes);
        byte[] GetEntryAttributes(IEntryInformation entryInformation);

        /// <summary>
        /// accessMode applies to this entry stream and is passed separately from the mode given to
        /// Init.
        /// </summary>
        Stream CreateDataEntryStream(IEntryInformation entryInformation,
                                    ContainerAccessMode accessMode);

        void Close();

        /// <summary>
        /// Returns an IDataProvider, so construction and Init can be chained in one expression.
        /// </summary>
        IDataProvider Init(string path,
                           ContainerOpenMode openMode,
                           ContainerAccessMode accessMode,
                           ContainerShareMode shareMode,
                           byte[] cryptKeyForPath,
                           bool recreateIfFail);


    }
}
