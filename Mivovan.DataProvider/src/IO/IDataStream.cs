using System.Collections.Generic;

using System.IO;

using Mivovan.Core.Services.Container.Interfaces;
using Mivovan.Core.Services.Container.Constants;
using System.Linq;

namespace Mivovan.DataProvider.IO
{
	/// <summary>
	/// Provides storage for a single bundle (file) and each entry in it with special attributes for each one. 
	/// There is a prohibition on entering and reading the bundle for each entry until it is closed.
	/// There is a prohibition on entering and reading more than 1 entry in writing mode.
	/// </summary>
	public interface IDataStream
	{
		/// <summary>
		/// Returns all available entries.
		/// </summary>
		/// <returns>List of all entries that are in the stream.</returns>
		IEntryInformation[] GetEntryList();

		/// <summary>
		/// Adds a new entry to the stream.
		/// </summary>
		/// <param name="entryPath"> The path of the entry being added. </param>
		/// <returns>The value of the information for the added entry.</returns>
		IEntryInformation AppendEntry(string entryPath);

		/// <summary>
		/// Deletes an existing entry from the stream.
		/// </summary>
		/// <param name="entryInformation"> The value of the information for the entry which will be deleted.</param>
		void DeleteEntry(IEntryInformation entryInformation);



		/// <summary>
		/// Sets the value of the bundle attrubute for bundle.
		/// </summary>
		/// <param name="bundleAttribute"> Bundle atribute to set value.</param>
		/// <param name="attributes">collection of values.</param>
		void SetBundleAttrubute(ContainerAttribute bundleAttribute, byte[] attributes);

		/// <summary>
		/// Sets the value of the attrubutes for entry.
		/// </summary>
		/// <param name="entryInformation"> Indentify entry.</param>
		/// <param name="attrubutes">Attributes for entry.</param>
		void SetEntryAttributes(IEntryInformation entryInformation, byte[] attrubutes);

		/// <summary>
		/// Get the array of attribute values of the bundle.
		/// </summary>
		/// <param name="bundleAttribute"> Bundle atribute to get value.</param>
		/// <returns>Values of bundle attributes.</returns>
		byte[] GetBundleAttribute(ContainerAttribute bundleAttribute);

		/// <summary>
		/// Get the array of attribute values of the entry.
		/// </summary>
		/// <param name="entryInformation"> Indentify entry.</param>
		/// <returns>Values of entry attributes.</returns>
		byte[] GetEntryAttributes(IEntryInformation entryInformation);



		/// <summary>
		/// Create a data stream to transfer the data from the container for the selected entry.
		/// The state of other entries will be reset.
		/// No more <see cref="GetEntryList"/> or <see cref="CreateDataEntryStream"/> could call until the last stream is not closed.
		/// No more <see cref="AppendEntry"/> or <see cref="DeleteEntry"/> could call until the last stream is active.
		/// </summary>
		/// <param name="entryInformation"> Indentify entry for creating input data stream.</param>
		/// <param name="accessMode"> Mode in wich entry should be opened.</param>
		/// <returns>New data stream corresponding to an entry. </returns>
		Stream CreateDataEntryStream(IEntryInformation entryInformation, ContainerAccessMode accessMode);

		/// <summary>
		/// Closes resources held by this instance.
		/// </summary>
		void Close();
	}
}
