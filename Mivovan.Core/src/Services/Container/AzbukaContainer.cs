using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mivovan.Core.Services.Container.Constants;
using Mivovan.Core.Services.Container.Interfaces;

namespace Mivovan.Core.Services.Container
{
    /// <summary>
    /// A book in the AZBUKA container format, read through the data provider the factory is given.
    /// </summary>
    internal class AzbukaContainer : IContainer
    {
        private readonly IDataProvider _dataProvider;
        private readonly IEntryInformation[] _entries;

        public AzbukaContainer(IDataProvider dataProvider, string path)
        {
            // Init opens the file and returns the provider to read it through. No key for entry
            // names is known to the app, so names are read as plain text.
            _dataProvider = dataProvider.Init(path, ContainerOpenMode.Open, ContainerAccessMode.Read,
                ContainerShareMode.Read, null, false);
            _entries = _dataProvider.GetEntryList();
        }

        public async Task<Stream> GetFileStream(string path)
        {
            IEntryInformation entry = GetEntry(path);

            // Books may start from "index.xhtml", so a request for "index.html" falls back to it.
            if (path == "index.html" && entry == null)
            {
                entry = GetEntry("index.xhtml");
            }

            if (entry == null)
                return Stream.Null;

            // Copied into memory and rewound, so the caller's stream outlives the entry stream
            // disposed here.
            using (var inputStream = _dataProvider.CreateDataEntryStream(entry, ContainerAccessMode.Read))
            {
                var reader = new MemoryStream();
                inputStream.CopyTo(reader);
                reader.Seek(0, SeekOrigin.Begin);

                return reader;
            }
        }

        private IEntryInformation GetEntry(string path)
        {
            // Entry paths carry no leading slash, so "/p.html" is looked up as "p.html".
            path = path.TrimStart('/');
            return _entries.FirstOrDefault(entry => entry.Path == path);
        }

        /// <summary>
        /// Only Close releases the file; Dispose does nothing, as for ZipContainer.
        /// </summary>
        public async Task Close()
        {
            _dataProvider.Close();
        }

        public void Dispose()
        {
        }
    }
}
