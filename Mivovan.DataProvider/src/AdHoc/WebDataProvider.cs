/*
 * Exposes a remote container, reached over HTTP, as a read-only data provider whose bytes are
 * cached in two local files. Reads flow from IO.DataStream through FileCacheStream, which asks
 * FileCache to split each request into ranges already on disk and gaps. Gaps are fetched from
 * BundleServerConnectionStream, a pass-through over WebConnectionStream that issues HTTP range
 * requests, and are appended to the cache before being copied out. FileCache keeps a sorted
 * in-memory index of cached ranges and mirrors it in a block file of 24-byte records, so a cache
 * left under the same prefix is reloaded on construction. VirtualStream supplies the position
 * bookkeeping that the cache stream and the web stream share, and every operation that would
 * change the container throws NotSupportedException.
 */
namespace Mivovan.DataProvider.AdHoc
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Mivovan.Core.Services.Container.Constants;
    using Mivovan.Core.Services.Container.Interfaces;
    using Mivovan.DataProvider.Misc;

    /// <summary>
    /// Представляет класс простого провайдера данных, который обрабатывает передачу клиент-сервер для просмотра бандла.
    /// </summary>
    public class WebDataProvider : DataProvider
    {
        /// <summary>
        /// Container reader that parses the bundle from _sourceStream; every read-side provider
        /// method forwards to it.
        /// </summary>
        private readonly IO.DataStream _dataStream;
        /// <summary>
        /// The caching stream handed to _dataStream; disposing it also disposes the HTTP streams
        /// beneath it, because FileCacheStream is built through the constructor that sets
        /// disposeSourceStream.
        /// </summary>
        private readonly Stream _sourceStream;
        /// <summary>
        /// Shared with _sourceStream but owned here: FileCacheStream never disposes it, so Dispose
        /// closes it last.
        /// </summary>
        private readonly FileCache _fileCache;

        /// <summary>
        /// Builds, in order, the file cache, the HTTP stream wrapped by the caching stream, and the
        /// container reader. blockSize becomes the cache's minimum fetch size, so even a small read
        /// pulls at least that many bytes from the server. A maximumCacheSize of zero or less means
        /// no limit, and timeout is given to each HTTP request in milliseconds.
        /// </summary>
        public WebDataProvider(
            Uri uri,
            byte[] cryptKeyForPath,
            string cacheFilePrefix = null,
            bool temporaryCache = false,
            bool recreateCache = false,
            long maximumCacheSize = -1,
            int blockSize = 16 * 1024,
            int timeout = 100000)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            if (blockSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(blockSize));
            }

            // Path.GetTempFileName creates an empty file and returns its path; that file is left
            // in place and its path serves as the prefix for the two cache files.
            if (string.IsNullOrEmpty(cacheFilePrefix))
            {
                cacheFilePrefix = Path.GetTempFileName();
            }

            // The same two names that CacheFileNames returns for this prefix.
            string dataFilePath = $"{cacheFilePrefix}_data";
            string blockFilePath = $"{cacheFilePrefix}_block";

            // Deleting before FileCache opens the files makes it start with an empty index;
            // File.Delete does nothing when a file is absent.
            if (recreateCache)
            {
                File.Delete(dataFilePath);
                File.Delete(blockFilePath);
            }

            // Opening the cache loads any block records already in the block file, so an earlier
            // cache under this prefix is reused unless recreateCache was set.
            _fileCache = new FileCache(dataFilePath, blockFilePath, temporaryCache, blockSize, maximumCacheSize);
            // If the HTTP stream or the container reader cannot be built, what was opened above is
            // released before the exception is rethrown.
            try
            {
                // WebConnectionStream is created with its request pending, so no HTTP request is
                // sent until Length or Read is first needed.
                _sourceStream = new FileCacheStream(new BundleServerConnectionStream(uri, timeout), _fileCache);
                _dataStream = IO.DataStream.Open(_sourceStream, false, cryptKeyForPath);
            }
            catch
            {
                // _sourceStream is still null when the FileCacheStream constructor itself threw,
                // hence the null-conditional; disposing the cache also deletes its files when
                // temporaryCache was set.
                _sourceStream?.Dispose();
                _fileCache.Dispose();
                throw;
            }
        }

        /// <summary>
        /// True makes the cache delete both of its files when the provider is disposed; it can be
        /// changed at any time before that.
        /// </summary>
        public bool TemporaryCache
        {
            get => _fileCache.RemoveCacheOnDispose;
            set => _fileCache.RemoveCacheOnDispose = value;
        }

        /// <summary>
        /// Setting a different value checks the size at once: if the data file is already larger
        /// than the new limit, the whole cache is discarded. Zero or less means unlimited.
        /// </summary>
        public long MaximumCacheSize
        {
            get => _fileCache.MaximumCacheSize;
            set => _fileCache.MaximumCacheSize = value;
        }

        /// <summary>
        /// Smallest number of bytes a single cache read covers; reads after the change use the new
        /// value.
        /// </summary>
        public int MinumumBlockSize
        {
            get => _fileCache.MinumumBlockSize;
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                _fileCache.MinumumBlockSize = value;
            }
        }

        /// <summary>
        /// Returns the data and block file names, in that order, built exactly as the constructor
        /// builds them. A prefix of "cache" gives "cache_data" and "cache_block".
        /// </summary>
        public static string[] CacheFileNames(string cacheFilePrefix)
        {
            return new[]
            {
                $"{cacheFilePrefix}_data",
                $"{cacheFilePrefix}_block"
            };
        }

        /// <summary>
        /// Only read access is allowed; a mode carrying the Write flag is refused before the
        /// container reader is touched.
        /// </summary>
        public override Stream CreateDataEntryStream(IEntryInformation entryInformation, ContainerAccessMode accessMode)
        {
            if (accessMode.HasFlag(ContainerAccessMode.Write))
            {
                throw new NotSupportedException("Режим записи в поток не поддерживается");
            }

            return _dataStream.CreateDataEntryStream(entryInformation, accessMode);
        }

        /// <summary>
        /// Answered by the container reader, whose reads all pass through the file cache.
        /// </summary>
        public override IEntryInformation[] GetEntryList()
        {
            return _dataStream.GetEntryList();
        }

        public override Task<IEntryInformation[]> GetEntryListAsync(CancellationToken cancellationToken, IProgress<IDataItemDescription<IEntryInformation>> progress)
        {
            return _dataStream.GetEntryListAsync(cancellationToken, progress);
        }

        /// <summary>
        /// The container is opened by the constructor from its Uri, so there is nothing to open
        /// here; DataProvider.Synchronized wraps it when a lock is wanted.
        /// </summary>
        public override IDataProvider Init(string path, ContainerOpenMode openMode, ContainerAccessMode accessMode, ContainerShareMode shareMode, byte[] cryptKeyForPath, bool recreateIfFail)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The provider is read-only: adding or deleting entries and setting entry or bundle
        /// attributes all throw NotSupportedException, while the attribute getters below forward to
        /// the container reader.
        /// </summary>
        public override IEntryInformation AppendEntry(string entryPath)
        {
            throw new NotSupportedException();
        }

        public override Task<IEntryInformation> AppendEntryAsync(string entryPath, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress)
        {
            throw new NotSupportedException();
        }

        public override void DeleteEntry(IEntryInformation entryInformation)
        {
            throw new NotSupportedException();
        }

        public override Task DeleteEntryAsync(IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress)
        {
            throw new NotSupportedException();
        }
        public override void SetBundleAttrubute(ContainerAttribute bundleAttribute, byte[] attributes)
        {
            throw new NotSupportedException();
        }
        public override Task SetBundleAttrubuteAsync(ContainerAttribute bundleAttribute, byte[] attribute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            throw new NotSupportedException();
        }
        public override byte[] GetBundleAttribute(ContainerAttribute bundleAttribute)
        {
            return _dataStream.GetBundleAttribute(bundleAttribute);
        }
        public override Task<byte[]> GetBundleAttributeAsync(ContainerAttribute bundleAttribute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            return _dataStream.GetBundleAttributeAsync(bundleAttribute, cancellationToken, progress);
        }
        public override void SetEntryAttributes(IEntryInformation entryInformation, byte[] attrubutes)
        {
            throw new NotSupportedException();
        }

        public override Task SetEntryAttributesAsync(IEntryInformation entryInformation, byte[] attrubute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            throw new NotSupportedException();
        }

        public override byte[] GetEntryAttributes(IEntryInformation entryInformation)
        {
            return _dataStream.GetEntryAttribute(entryInformation);
        }

        public override Task<byte[]> GetEntryAttributesAsync(IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            return _dataStream.GetEntryAttributeAsync(entryInformation, cancellationToken, progress);
        }

        /// <summary>
        /// The container reader is disposed before the stream it reads, and the cache last, since
        /// FileCacheStream refers to it until then. Nothing is released on the finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            _dataStream.Dispose();
            _sourceStream.Dispose();
            _fileCache.Dispose();
        }

        /// <summary>
        /// Read-only stream over the remote data that serves each read through FileCache and keeps
        /// its own position via VirtualStream. Moving this stream's position never touches the
        /// source; the source is positioned inside FileCache only when a gap has to be fetched.
        /// </summary>
        internal class FileCacheStream : VirtualStream
        {
            /// <summary>
            /// When true, Dispose also disposes the source stream; the two-argument constructor
            /// sets it.
            /// </summary>
            private readonly bool _disposeSourceStream;

            private readonly FileCache _fileCache;

            private readonly Stream _sourceStream;

            /// <summary>
            /// Cleared on Dispose so later reads throw InvalidOperationException instead of
            /// reaching a closed cache.
            /// </summary>
            private bool _canRead;

            /// <summary>
            /// Disposes the source stream together with this stream.
            /// </summary>
            public FileCacheStream(Stream sourceStream, FileCache fileCahce)
                : this(sourceStream, fileCahce, true)
            {
            }

            public FileCacheStream(Stream sourceStream, FileCache fileCahce, bool disposeSourceStream)
            {
                if (sourceStream == null)
                {
                    throw new ArgumentNullException(nameof(sourceStream));
                }

                if (fileCahce == null)
                {
                    throw new ArgumentNullException(nameof(fileCahce));
                }

                _sourceStream = sourceStream;
                _disposeSourceStream = disposeSourceStream;
                _fileCache = fileCahce;
                _canRead = true;
            }

            public override bool CanRead => _canRead;

            public override bool CanWrite => false;

            /// <summary>
            /// Forwards to the source, so on the web chain the first access can send an HTTP
            /// request to learn the length.
            /// </summary>
            public override long Length => _sourceStream.Length;

            /// <summary>
            /// _canRead is cleared in finally so the stream counts as closed even when disposing
            /// the source throws.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                try
                {
                    if (disposing && _disposeSourceStream)
                    {
                        _sourceStream.Dispose();
                    }
                }
                finally
                {
                    _canRead = false;
                    base.Dispose(disposing);
                }
            }

            /// <summary>
            /// This stream holds no buffer of its own; fetched bytes go straight to the cache files
            /// inside FileCache.
            /// </summary>
            public override void Flush()
            {
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Reads at most count bytes from Position. Returns 0 for a count of 0 or at or past
            /// Length; otherwise FileCache may return fewer bytes than asked when the source ends
            /// early.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                if (!CanRead)
                {
                    throw new InvalidOperationException(Properties.Resources.NotSupported_UnreadableStream);
                }

                if (buffer == null)
                {
                    throw new ArgumentNullException(nameof(buffer));
                }

                if (offset < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(offset));
                }

                if (count < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(offset));
                }

                // Argument checks come before the end-of-stream check, so bad arguments throw even
                // at the end.
                if ((buffer.Length < offset + count))
                {
                    throw new ArgumentException(Properties.Resources.Buffer_InvalidBufferLength);
                }

                var currentPosition = Position;
                if (count == 0 || currentPosition >= Length)
                {
                    return 0;
                }

                // IncrementPosition is passed as the callback so Position advances after each
                // cached or fetched part; the total never exceeds count, so the int cast holds.
                return (int)_fileCache.ReadAndCacheFrom(_sourceStream, currentPosition, buffer, offset, count, IncrementPosition);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Disk cache of byte ranges of a remote stream. Each range's bytes are appended to the
        /// data file, and it gets a 24-byte record in the block file, three Int64 values for its
        /// source offset, size and position in the data file, plus an entry in the sorted in-memory
        /// index.
        /// </summary>
        internal class FileCache : IDisposable
        {
            private readonly CachedBlockCollection _blocks;

            /// <summary>
            /// Data file; bytes are only appended, except when CheckSize truncates it to zero.
            /// </summary>
            private readonly FileStream _dataStream;

            /// <summary>
            /// Block file holding one record per cached range, in append order.
            /// </summary>
            private readonly FileStream _headerStream;

            private readonly string _dataFilePath;

            private readonly string _blockFilePath;

            private int _minumumCacheBlockSize;

            /// <summary>
            /// A limit of long.MaxValue means unlimited.
            /// </summary>
            private long _maximumCacheSize;

            private bool _removeCacheOnDispose;

            /// <summary>
            /// Both files are opened or created read-write with FileShare.Read, so another process
            /// may read them but not open them for writing while this cache is open. The index is
            /// rebuilt from the block file, so the two files must stay consistent with each other
            /// between runs.
            /// </summary>
            public FileCache(string dataFilePath, string blockFilePath, bool removeCacheOnDispose, int minumumCacheBlockSize = 16 * 1024, long maximumCacheSize = -1)
            {
                if (dataFilePath == null)
                {
                    throw new ArgumentNullException(nameof(dataFilePath));
                }

                if (blockFilePath == null)
                {
                    throw new ArgumentNullException(nameof(dataFilePath));
                }

                if (minumumCacheBlockSize <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(minumumCacheBlockSize));
                }

                if (string.IsNullOrWhiteSpace(dataFilePath))
                {
                    throw new ArgumentException("dataFilePath is empty.");
                }

                if (string.IsNullOrWhiteSpace(blockFilePath))
                {
                    throw new ArgumentException("blockFilePath is empty.");
                }

                _removeCacheOnDispose = removeCacheOnDispose;
                _minumumCacheBlockSize = minumumCacheBlockSize;
                // Zero or negative disables the limit; for example -1 gives long.MaxValue.
                _maximumCacheSize = maximumCacheSize <= 0 ? long.MaxValue : maximumCacheSize;

                _dataFilePath = dataFilePath;
                _blockFilePath = blockFilePath;

                _dataStream = File.Open(dataFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                _headerStream = File.Open(blockFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);

                _blocks = new CachedBlockCollection();
                // A freshly opened file is positioned at 0, so LoadBlocks reads the block file
                // from its beginning.
                LoadBlocks(_headerStream, _blocks);
            }

            public int BlocksCount => _blocks.Count;

            public bool RemoveCacheOnDispose
            {
                get => _removeCacheOnDispose;
                set => _removeCacheOnDispose = value;
            }

            public int MinumumBlockSize
            {
                get => _minumumCacheBlockSize;
                set
                {
                    if (value <= 0)
                    {
                        throw new ArgumentOutOfRangeException(nameof(value));
                    }
                    _minumumCacheBlockSize = value;
                }
            }

            public long MaximumCacheSize
            {
                get => _maximumCacheSize;
                set
                {
                    // An equal value returns without a size check; any other value is normalized
                    // and checked at once, which can wipe the cache.
                    if (_maximumCacheSize == value)
                    {
                        return;
                    }

                    _maximumCacheSize = value <= 0 ? long.MaxValue : value;
                    CheckSize();
                }
            }

            public void Dispose()
            {
                Close();
            }

            /// <summary>
            /// Closes both files and then, if removal is set, deletes them. Deletion sits in
            /// finally, so it is still tried when a close throws; the block file delete has its own
            /// finally, so it runs even if the data file delete rethrows.
            /// </summary>
            public virtual void Close()
            {
                try
                {
                    _dataStream.Close();
                    _headerStream.Close();
                }
                finally
                {
                    if (_removeCacheOnDispose)
                    {
                        Action<string> deleteFileIfExist = (filePath) =>
                        {
                            try
                            {
                                File.Delete(filePath);
                            }
                            catch (Exception ex)
                            {
                                // Only failures tied to the path or the file's state are
                                // swallowed; any other exception propagates.
                                if (!(  ex is DirectoryNotFoundException ||
                                        ex is PathTooLongException ||
                                        ex is IOException ||
                                        ex is NotSupportedException ||
                                        ex is UnauthorizedAccessException))
                                {
                                    throw;
                                }
                            }
                        };

                        try
                        {
                            deleteFileIfExist(_dataFilePath);
                        }
                        finally
                        {
                            deleteFileIfExist(_blockFilePath);
                        }
                    }
                }
            }

            /// <summary>
            /// Fills buffer with up to count bytes from currentPosition of source, taking cached
            /// ranges from the data file and fetching the rest from source. The request is widened
            /// to at least MinumumBlockSize, and a missing gap is fetched and cached in full even
            /// when only its head is needed, so later nearby reads hit the cache. Returns the bytes
            /// copied; readCallback receives each part's byte count as it is copied.
            /// </summary>
            public long ReadAndCacheFrom(Stream source, long currentPosition, byte[] buffer, int bufferOffset, int count, Action<long> readCallback)
            {
                if (source == null)
                {
                    throw new ArgumentNullException(nameof(source));
                }

                if (buffer == null)
                {
                    throw new ArgumentNullException(nameof(buffer));
                }

                if (currentPosition < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(currentPosition));
                }

                if (bufferOffset < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(bufferOffset));
                }

                if (count < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(bufferOffset));
                }

                // Checked before any read, so an oversized cache is cleared here and the parts
                // below are computed against an empty index.
                CheckSize();

                if (count == 0)
                {
                    return 0;
                }

                // Example: the cache holds one block at 0 of 100 bytes, the minimum is 16, and the
                // read is at 90 for 30 bytes. The range [90,120) splits into Cache(90,10) and
                // Empty(100,20); 10 bytes are copied from the data file, then 20 are fetched from
                // the source at 100, appended as a new block and copied after them.
                var realBlockSize = Math.Max(count, _minumumCacheBlockSize);
                var dataParts = GetParties(currentPosition, realBlockSize);
                // The TakeWhile lambda reads this element before each part, so enumeration stops
                // once the loop has decremented it to zero; remaining parts, including read-ahead
                // past count, are skipped.
                var remainSize = new[] { (long)count };

                long temGradedSize = 0;
                byte[] tempBuffer = null;
                foreach (var dataPart in dataParts.TakeWhile(di => remainSize[0] > 0))
                {
                    long realNeedSize = Math.Min(remainSize[0], dataPart.DataSize);
                    switch (dataPart.DataSourceType)
                    {
                        case DataSourceType.Cache:
                            // A cache part of size 0 is skipped, because FindAndCopy rejects a
                            // zero count.
                            if (realNeedSize > 0)
                            {
                                // Copies from the block covering this offset into buffer, right
                                // after the bytes already placed.
                                FindAndCopy(dataPart.DataOffset, buffer, bufferOffset + temGradedSize, realNeedSize);
                            }
                            break;
                        case DataSourceType.Empty:
                            // On the web chain, setting Position to its current value does
                            // nothing, so back-to-back gaps keep the open HTTP response; any other
                            // value seeks and drops it.
                            source.Position = dataPart.DataOffset;
                            // The scratch buffer only grows and must hold a whole gap; a gap
                            // beyond int range fails the checked cast with OverflowException.
                            if (tempBuffer == null || tempBuffer.Length < dataPart.DataSize)
                            {
                                Array.Resize(ref tempBuffer, checked((int)dataPart.DataSize));
                            }
                            // The source may deliver fewer bytes than the gap near its end; only
                            // what arrived is cached, and realNeedSize is trimmed to it below.
                            var realReadSize = source.CopyStreamTo(tempBuffer, 0, dataPart.DataSize);
                            if (realReadSize > 0)
                            {
                                // A zero-byte read caches nothing.
                                Append(dataPart.DataOffset, tempBuffer, 0, realReadSize);
                            }
                            realNeedSize = Math.Min(realNeedSize, realReadSize);
                            Buffer.BlockCopy(
                                tempBuffer,
                                0,
                                buffer,
                                checked((int)(bufferOffset + temGradedSize)),
                                checked((int)(realNeedSize)));
                            break;
                        default:
                            throw new NotSupportedException(
                                string.Format("Enum value {0} not supported", dataPart.DataSourceType));
                    }

                    // Receives the bytes actually copied for this part, such as FileCacheStream's
                    // IncrementPosition.
                    readCallback?.Invoke(realNeedSize);
                    temGradedSize += realNeedSize;
                    remainSize[0] -= realNeedSize;
                }

                return temGradedSize;
            }

            /// <summary>
            /// Records bytes for source offset blockAddress: the new block's data position is the
            /// data file's current length, its record is appended to the block file and the bytes
            /// to the data file. If a block already starts at blockAddress, the index keeps the
            /// existing entry while both files still receive the new copy; LoadBlocks likewise
            /// keeps the first record on reload.
            /// </summary>
            internal void Append(long blockAddress, byte[] buffer, long offset, long count)
            {
                if (buffer == null)
                {
                    throw new ArgumentNullException(nameof(buffer));
                }
                if (offset < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(offset));
                }
                if (count < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(offset));
                }
                if (buffer.Length < offset + count)
                {
                    throw new ArgumentOutOfRangeException(nameof(count));
                }

                // Seeking both files to their ends keeps appends at the tail even after
                // ReadDataFromStream has moved the data file's position.
                _headerStream.Seek(0, SeekOrigin.End);
                _dataStream.Seek(0, SeekOrigin.End);

                var currentPoisition = _dataStream.Position;
                _blocks.TryAdd(blockAddress, new BlockInformation(currentPoisition, count));
                WriteBlockInformationToStream(_headerStream, new BlockInformationStructure(blockAddress, count, currentPoisition));
                WriteDataToStream(_dataStream, buffer, offset, count);
            }

            /// <summary>
            /// Copies the whole block that starts exactly at blockAddress into buffer from index 0,
            /// allocating it when null; an address that is not a block start leaves buffer
            /// untouched.
            /// </summary>
            internal void GetBuffer(long blockAddress, ref byte[] buffer)
            {
                if (!_blocks.Contains(blockAddress))
                {
                    return;
                }

                FindAndCopyInternal(blockAddress, ref buffer, 0, null);
            }

            /// <summary>
            /// Copies bufferCount bytes for a source offset that lies inside a cached block, which
            /// need not start at that offset.
            /// </summary>
            private void FindAndCopy(long estimatedBlockAddress, byte[] buffer, long bufferOffset, long bufferCount)
            {
                if (buffer == null)
                {
                    throw new ArgumentNullException(nameof(buffer));
                }
                if (bufferOffset < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(bufferOffset));
                }
                if (bufferCount <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(bufferCount));
                }
                if (buffer.Length < bufferOffset + bufferCount)
                {
                    throw new ArgumentOutOfRangeException(nameof(bufferCount));
                }

                FindAndCopyInternal(estimatedBlockAddress, ref buffer, bufferOffset, bufferCount);
            }

            /// <summary>
            /// Splits [dataOffset, dataOffset+dataSize) into consecutive parts in ascending order:
            /// Cache parts for ranges held by blocks and Empty parts for the gaps between and after
            /// them. Enumeration starts at the block at or nearest below dataOffset, so a block
            /// that begins earlier but covers dataOffset is included, and stops at the first block
            /// starting at or past the range end.
            /// </summary>
            internal DataPartInformation[] GetParties(long dataOffset, long dataSize)
            {
                if (dataOffset < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(dataOffset));
                }

                if (dataSize <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(dataSize), dataOffset, "Размер запрашиваемых данных должен быть больше нуля");
                }

                var result = new List<DataPartInformation>(128);
                var dataEndOffset = dataOffset + dataSize;
                // Tracks where covered data last ended; starting it at dataOffset turns any
                // uncovered head into an Empty part.
                var previosBlockEndOffset = dataOffset;

                foreach (var block in _blocks.Enumerate(dataOffset, CachedBlockCollection.NearType.Min).TakeWhile(block => block.BlockAddress < dataEndOffset))
                {
                    var currentBlockOffset = block.BlockAddress;
                    var currentBlockSize = block.BlockInformation.DataSize;
                    var currentBlockEndOffset = currentBlockOffset + currentBlockSize;

                    // The block starts at or after the covered point: the gap before it, if any,
                    // becomes Empty, then the block is added clipped at the range end. Example:
                    // block at 100 of 50 bytes, range [80,144) gives Empty(80,20) and
                    // Cache(100,44).
                    if (previosBlockEndOffset <= currentBlockOffset)
                    {
                        if (previosBlockEndOffset < currentBlockOffset)
                        {
                            result.Add(new DataPartInformation(
                                    previosBlockEndOffset,
                                    currentBlockOffset - previosBlockEndOffset,
                                    DataSourceType.Empty));
                        }

                        var realBlockSize = dataEndOffset < currentBlockEndOffset ? dataEndOffset - currentBlockOffset : currentBlockSize;
                        result.Add(new DataPartInformation(currentBlockOffset, realBlockSize, DataSourceType.Cache));
                    }
                    else if (dataOffset < currentBlockEndOffset)
                    {
                        // The block starts before the covered point but reaches past dataOffset,
                        // as a block that began before the range does, so the part starts at
                        // dataOffset. Example: block at 0 of 100 bytes, range [90,120) gives
                        // Cache(90,10).
                        var realBlockSize = dataEndOffset < currentBlockEndOffset
                            ? dataEndOffset - currentBlockOffset
                            : currentBlockEndOffset - dataOffset;
                        result.Add(new DataPartInformation(dataOffset, realBlockSize, DataSourceType.Cache));
                    }

                    // A block that ends before dataOffset leaves the covered point at dataOffset,
                    // so it adds no part and moves nothing.
                    previosBlockEndOffset = currentBlockEndOffset < dataOffset ? dataOffset : currentBlockEndOffset;
                }

                // Whatever lies after the last block up to the range end is one Empty part; with
                // no blocks at all, the whole range is a single Empty part.
                if (previosBlockEndOffset < dataEndOffset)
                {
                    result.Add(new DataPartInformation(
                            previosBlockEndOffset,
                            dataEndOffset - previosBlockEndOffset,
                            DataSourceType.Empty));
                }

                // Returned as an array, so the parts are fixed before the caller appends new
                // blocks to the index.
                return result.ToArray();
            }

            /// <summary>
            /// Enforces the limit on the data file's length only, all or nothing: once the length
            /// exceeds it, the index is cleared and both files are truncated to zero. It runs at
            /// each ReadAndCacheFrom and on a limit change, not after an append, so the file can
            /// pass the limit by one read's worth of bytes until the next check.
            /// </summary>
            private void CheckSize()
            {
                if (_dataStream.Length <= _maximumCacheSize)
                {
                    return;
                }

                _blocks.Clear();
                _dataStream.SetLength(0);
                _headerStream.SetLength(0);
            }

            /// <summary>
            /// Reads records one after another until the end of the block file and adds each to the
            /// index; a repeated source offset keeps the first record. A trailing partial record
            /// makes BinaryReader throw EndOfStreamException, which fails the FileCache
            /// constructor.
            /// </summary>
            private static void LoadBlocks(Stream stream, CachedBlockCollection blocks)
            {
                var blockCounter = 0;
                while (stream.Position < stream.Length)
                {
                    var blockInformation = ReadBlockInformationFromStream(stream);
                    blocks.TryAdd(blockInformation.OriginalOffset, new BlockInformation(blockInformation.StreamDataOffset, blockInformation.DataSize));
                    blockCounter++;
                }
            }

            /// <summary>
            /// Reads one record as three Int64 values in the order WriteBlockInformationToStream
            /// writes them; any negative field throws InvalidDataException.
            /// </summary>
            private static BlockInformationStructure ReadBlockInformationFromStream(Stream stream)
            {
                var binaryReader = new BinaryReader(stream);
                var originalOffset = binaryReader.ReadInt64();
                var dataSize = binaryReader.ReadInt64();
                var streamDataOffset = binaryReader.ReadInt64();

                if (originalOffset < 0 || dataSize < 0 || streamDataOffset < 0)
                {
                    throw new InvalidDataException(@"Информация о блоке не может быть прочитана. Данные о блоке имеют неверный формат.");
                }

                return new BlockInformationStructure(originalOffset, dataSize, streamDataOffset);
            }

            /// <summary>
            /// Writes the 24-byte record at the stream's current position, which Append has moved
            /// to the end.
            /// </summary>
            private static void WriteBlockInformationToStream(Stream stream, BlockInformationStructure blockInformationStructure)
            {
                var binaryWriter = new BinaryWriter(stream);
                binaryWriter.Write(blockInformationStructure.OriginalOffset);
                binaryWriter.Write(blockInformationStructure.DataSize);
                binaryWriter.Write(blockInformationStructure.StreamDataOffset);
            }

            /// <summary>
            /// Copies count bytes from streamOffset of the data file into buffer at bufferOffset by
            /// wrapping that slice of buffer in a fixed-size MemoryStream as the destination;
            /// offsets or counts beyond int range throw OverflowException.
            /// </summary>
            private static void ReadDataFromStream(Stream stream, long streamOffset, byte[] buffer, long bufferOffset, long count)
            {
                stream.Seek(streamOffset, SeekOrigin.Begin);
                using (var destinationStream = new MemoryStream(buffer, checked((int)bufferOffset), checked((int)count)))
                {
                    stream.CopyStreamTo(destinationStream, count);
                }
            }

            /// <summary>
            /// Writes the buffer slice to stream at its current position by reading it through a
            /// MemoryStream view of that slice.
            /// </summary>
            private static void WriteDataToStream(Stream stream, byte[] buffer, long offset, long count)
            {
                using (var destinationStream = new MemoryStream(buffer, checked((int)offset), checked((int)count)))
                {
                    destinationStream.CopyTo(stream);
                }
            }

            /// <summary>
            /// Finds the block at or nearest below blockOffset and copies from the matching spot
            /// inside it. With bufferCount, that many bytes are copied, capped by the block's
            /// DataSize; without it, the rest of the block from that spot. Example: block at 0
            /// stored at data position 500, blockOffset 90, count 10: offset is 90 and 10 bytes are
            /// read from data position 590.
            /// </summary>
            private void FindAndCopyInternal(long blockOffset, ref byte[] buffer, long bufferOffset, long? bufferCount)
            {
                BlockInformation blockInformation;
                long offset;

                // An address below the first block, or an empty index, has no block at or below it
                // and throws KeyNotFoundException.
                if (!_blocks.Find(blockOffset, out blockInformation, out offset, CachedBlockCollection.NearType.Min))
                {
                    throw new KeyNotFoundException($"Ближайшее смещение {blockOffset} в списке блоков не найдено.");
                }

                var realDataSize = bufferCount != null
                    ? Math.Min((long)bufferCount, blockInformation.DataSize)
                    : blockInformation.DataSize - offset;

                // A null buffer is allocated to hold bufferOffset plus the copied bytes, which
                // GetBuffer relies on.
                if (buffer == null)
                {
                    buffer = new byte[bufferOffset + realDataSize];
                }
                else if (buffer.Length < bufferOffset + realDataSize)
                {
                    throw new ArgumentException(
                        @"Размер буфера меньше размера копируемых данных. Необходимо либо увеличить размер буфера, либо задать параметр bufferCount");
                }

                ReadDataFromStream(_dataStream, blockInformation.StreamDataOffset + offset, buffer, bufferOffset, realDataSize);
            }

            private void ContractInvariant()
            {
            }

            /// <summary>
            /// One part of a requested range: where it starts in the source, how long it is, and
            /// whether it comes from the cache or must be fetched.
            /// </summary>
            internal struct DataPartInformation
            {
                private readonly long _dataOffset;
                private readonly long _dataSize;
                private readonly DataSourceType _dataSourceType;

                public DataPartInformation(long dataOffset, long dataSize, DataSourceType dataSourceType)
                {
                    if (dataOffset < 0)
                    {
                        throw new ArgumentOutOfRangeException(nameof(dataOffset));
                    }

                    if (dataSize < 0)
                    {
                        throw new ArgumentOutOfRangeException(nameof(dataSize));
                    }

                    if (!Enum.IsDefined(typeof(DataSourceType), dataSourceType))
                    {
                        throw new ArgumentOutOfRangeException(nameof(dataSize));
                    }

                    _dataOffset = dataOffset;
                    _dataSize = dataSize;
                    _dataSourceType = dataSourceType;
                }

                public DataSourceType DataSourceType => _dataSourceType;

                public long DataOffset => _dataOffset;

                public long DataSize => _dataSize;

                public override string ToString()
                {
                    return $"{_dataOffset} [{_dataSize}]";
                }
            }

            /// <summary>
            /// Cache means the bytes are already in the data file; Empty marks a gap that
            /// ReadAndCacheFrom fetches from the source.
            /// </summary>
            public enum DataSourceType
            {
                Cache,
                Empty,
            }

            /// <summary>
            /// Index of cached blocks sorted by source offset, kept as two parallel lists where the
            /// same position in each describes one block. Lookups use List.BinarySearch, whose
            /// negative result is the bitwise complement of the insertion point.
            /// </summary>
            private class CachedBlockCollection : IEnumerable<CachedBlock>
            {
                private readonly List<long> _listOfAddress;

                private readonly List<BlockInformation> _listOfItems;

                /// <summary>
                /// How a missed lookup is resolved: Min takes the largest address below, Max the
                /// first address above.
                /// </summary>
                internal enum NearType
                {
                    Min,
                    Max,
                }

                public CachedBlockCollection()
                {
                    _listOfAddress = new List<long>();
                    _listOfItems = new List<BlockInformation>();
                }

                public int Count => _listOfAddress.Count;

                /// <summary>
                /// Yields every block, because addresses are never negative, so a search for 0
                /// either hits the first block or returns -1.
                /// </summary>
                public IEnumerator<CachedBlock> GetEnumerator()
                {
                    return Enumerate(0).GetEnumerator();
                }

                IEnumerator IEnumerable.GetEnumerator()
                {
                    return GetEnumerator();
                }

                public void Clear()
                {
                    _listOfAddress.Clear();
                    _listOfItems.Clear();
                }

                /// <summary>
                /// An exact hit gives offset 0. On a miss with nearType set, the neighbour it picks
                /// is used and offset is the distance from that block's start; a miss below every
                /// address, or with no nearType, returns false with offset -1. Example: addresses
                /// 0, 100, 200, lookup 150 with Min gives the block at 100 and offset 50. The shown
                /// callers pass only Min.
                /// </summary>
                public bool Find(long blockAddress, out BlockInformation blockInformation, out long offset, NearType? nearType = null)
                {
                    var index = GetBinarySearchIndex(blockAddress);
                    if (index < 0)
                    {
                        if (index == -1 || nearType == null)
                        {
                            offset = -1;
                            blockInformation = default(BlockInformation);
                            return false;
                        }

                        index = TranslateBinarySearchIndex(index, (NearType)nearType);
                    }

                    offset = blockAddress - _listOfAddress[index];
                    blockInformation = _listOfItems[index];
                    return true;
                }

                /// <summary>
                /// Inserts at the sorted position, returning false and changing nothing when the
                /// address is already present. -1 is handled here because
                /// TranslateBinarySearchIndex returns -1 unchanged rather than the insertion point
                /// 0.
                /// </summary>
                public bool TryAdd(long blockAddress, BlockInformation blockInformation)
                {
                    var index = GetBinarySearchIndex(blockAddress);
                    if (index >= 0)
                    {
                        return false;
                    }

                    if (index == -1)
                    {
                        index = 0;
                    }
                    else
                    {
                        index = TranslateBinarySearchIndex(index, NearType.Max);
                    }

                    _listOfAddress.Insert(index, blockAddress);
                    _listOfItems.Insert(index, blockInformation);
                    return true;
                }

                public bool Contains(long blockAddress)
                {
                    return GetBinarySearchIndex(blockAddress) >= 0;
                }

                /// <summary>
                /// Lazily yields blocks from a start index to the end. An exact hit starts there;
                /// otherwise Max starts at the first address above startDataOffset and Min at the
                /// nearest below, and -1 starts at the first block. Count and the lists are reread
                /// each step, so changing them while iterating shifts what is yielded.
                /// </summary>
                public IEnumerable<CachedBlock> Enumerate(long startDataOffset, NearType nearType = NearType.Max)
                {
                    var index = GetBinarySearchIndex(startDataOffset);
                    var loopStartIndex = index == -1 ? 0 : TranslateBinarySearchIndex(index, nearType);

                    for (int i = loopStartIndex; i < _listOfAddress.Count; i++)
                    {
                        yield return new CachedBlock(_listOfAddress[i], _listOfItems[i]);
                    }
                }

                /// <summary>
                /// Turns a negative BinarySearch result into a neighbour index: Min gives the
                /// complement minus one, the last address below; Max gives the complement, the
                /// first address above, which equals Count when none is. Example: addresses 0, 100,
                /// 200, a search for 150 returns -3; Min gives 1 and Max gives 2.
                /// </summary>
                private static int TranslateBinarySearchIndex(int index, NearType nearType)
                {
                    if (index >= 0)
                    {
                        return index;
                    }

                    if (index == -1)
                    {
                        return -1;
                    }

                    switch (nearType)
                    {
                        case NearType.Min:
                            return checked(0 - index - 2);
                        case NearType.Max:
                            return checked(0 - index - 1);
                        default:
                            throw new NotSupportedException(string.Format("Enum value {0} not supported", nearType));
                    }
                }

                private int GetBinarySearchIndex(long address)
                {
                    var currentCount = Count;
                    return _listOfAddress.BinarySearch(address);
                }

                private void CheckOnEveryPublic()
                {
                }
            }

            /// <summary>
            /// Pairs a source offset with its BlockInformation for enumeration; a negative offset
            /// is rejected.
            /// </summary>
            private struct CachedBlock
            {
                private readonly long _blockAddress;

                private readonly BlockInformation _blockInformation;

                public CachedBlock(long blockAddress, BlockInformation blockInformation)
                {
                    if (blockAddress < 0)
                    {
                        throw new ArgumentOutOfRangeException(nameof(blockAddress));
                    }

                    _blockAddress = blockAddress;
                    _blockInformation = blockInformation;
                }

                public long BlockAddress => _blockAddress;

                public BlockInformation BlockInformation => _blockInformation;
            }

            /// <summary>
            /// Where a block's bytes sit in the data file and how many there are; the constructor
            /// takes the data position before the size.
            /// </summary>
            private struct BlockInformation
            {
                private readonly long _dataSize;

                private readonly long _streamDataOffset;

                public BlockInformation(long streamDataOffset, long dataSize)
                {
                    if (streamDataOffset < 0)
                    {
                        throw new ArgumentOutOfRangeException(nameof(streamDataOffset));
                    }

                    if (dataSize < 0)
                    {
                        throw new ArgumentOutOfRangeException(nameof(dataSize));
                    }

                    _streamDataOffset = streamDataOffset;
                    _dataSize = dataSize;
                }

                public long StreamDataOffset => _streamDataOffset;

                public long DataSize => _dataSize;
            }

            /// <summary>
            /// One block-file record; its fields are written and read in the order OriginalOffset,
            /// DataSize, StreamDataOffset.
            /// </summary>
            private struct BlockInformationStructure
            {
                private readonly long _dataSize;

                private readonly long _originalOffset;

                private readonly long _streamDataOffset;

                public BlockInformationStructure(long originalOffset, long dataSize, long streamDataOffset)
                {
                    if (originalOffset < 0)
                    {
                        throw new ArgumentOutOfRangeException(nameof(originalOffset));
                    }

                    if (dataSize < 0)
                    {
                        throw new ArgumentOutOfRangeException(nameof(dataSize));
                    }

                    if (streamDataOffset < 0)
                    {
                        throw new ArgumentOutOfRangeException(nameof(streamDataOffset));
                    }

                    _originalOffset = originalOffset;
                    _dataSize = dataSize;
                    _streamDataOffset = streamDataOffset;
                }

                public long OriginalOffset => _originalOffset;

                public long DataSize => _dataSize;

                public long StreamDataOffset => _streamDataOffset;
            }
        }

        /// <summary>
        /// Pass-through stream over a WebConnectionStream opened with keep-alive, checking the
        /// capability flags before forwarding Seek, Read and Write. The inner stream cannot write,
        /// so Write always throws InvalidOperationException, and SetLength reaches the inner
        /// NotSupportedException.
        /// </summary>
        internal class BundleServerConnectionStream : Stream
        {
            private readonly Stream _connectionStream;

            public BundleServerConnectionStream(Uri uri, int timeout = 100000)
            {
                if (uri == null)
                {
                    throw new ArgumentNullException(nameof(uri));
                }

                // Keep-alive lets one response serve sequential reads; pendingCreateRequest keeps
                // its default, so nothing is sent yet.
                var webConnectionStream = new WebConnectionStream(uri, timeout, keepAlive: true);
                _connectionStream = webConnectionStream;
            }

            public override bool CanRead => _connectionStream.CanRead;

            public override bool CanSeek => _connectionStream.CanSeek;

            public override bool CanWrite => _connectionStream.CanWrite;

            public override long Length => _connectionStream.Length;

            /// <summary>
            /// Setting Position runs the inner stream's Seek when the value changes, which discards
            /// its open response.
            /// </summary>
            public override long Position
            {
                get => _connectionStream.Position;
                set => _connectionStream.Position = value;
            }

            protected override void Dispose(bool disposing)
            {
                try
                {
                    if (disposing)
                    {
                        _connectionStream.Dispose();
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }

            public override void Flush()
            {
                _connectionStream.Flush();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                if (!CanSeek)
                {
                    throw new InvalidOperationException(Properties.Resources.NotSupported_UnseekableStream);
                }
                return _connectionStream.Seek(offset, origin);
            }

            public override void SetLength(long value)
            {
                _connectionStream.SetLength(value);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (!CanRead)
                {
                    throw new InvalidOperationException(Properties.Resources.NotSupported_UnreadableStream);
                }
                return _connectionStream.Read(buffer, offset, count);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (!CanWrite)
                {
                    throw new InvalidOperationException(Properties.Resources.NotSupported_UnwritableStream);
                }

                _connectionStream.Write(buffer, offset, count);
            }

            /// <summary>
            /// Seekable read-only view of an HTTP resource. Length comes from the Content-Length of
            /// an unranged request made on first use; each read continues on the kept response when
            /// keep-alive is set and the position has not moved, or otherwise opens a new request
            /// with a Range header from the current position.
            /// </summary>
            private class WebConnectionStream : VirtualStream
            {
                private readonly bool _keepAlive;
                private readonly int _timeout;
                private readonly Uri _uri;
                /// <summary>
                /// -1 until a response has supplied Content-Length.
                /// </summary>
                private long _length;
                /// <summary>
                /// Open response body whose read position matches Position; null when none is kept
                /// or after a seek.
                /// </summary>
                private Stream _sessionStream;
                private bool _canRead;

                public WebConnectionStream(Uri uri, int timeout = 100000, bool keepAlive = true, bool pendingCreateRequest = true)
                {
                    if (uri == null)
                    {
                        throw new ArgumentNullException(nameof(uri));
                    }

                    _uri = uri;
                    _timeout = timeout;
                    _keepAlive = keepAlive;
                    _length = -1;
                    _sessionStream = null;
                    _canRead = true;

                    // With pendingCreateRequest false the length request is sent at once instead
                    // of on first Length access.
                    if (!pendingCreateRequest)
                    {
                        TryRequestStreamLength();
                    }
                }

                public override bool CanRead => _canRead;

                public override bool CanWrite => false;

                /// <summary>
                /// Each access while the length is still unknown sends a request; a response
                /// without Content-Length leaves it at -1, so later accesses ask again.
                /// </summary>
                public override long Length
                {
                    get
                    {
                        TryRequestStreamLength();
                        return _length;
                    }
                }

                protected override void Dispose(bool disposing)
                {
                    try
                    {
                        if (disposing)
                        {
                            _sessionStream?.Dispose();
                        }
                    }
                    finally
                    {
                        if (disposing)
                        {
                            _canRead = false;
                        }
                        base.Dispose(disposing);
                    }
                }

                /// <summary>
                /// Moves the virtual position; when it actually changes, the kept response is
                /// dropped because its body no longer matches, and the next read opens a ranged
                /// request.
                /// </summary>
                public override long Seek(long offset, SeekOrigin origin)
                {
                    if (!CanSeek)
                    {
                        throw new InvalidOperationException(Properties.Resources.NotSupported_UnseekableStream);
                    }

                    // The new position is clamped against Length, so an unknown length fails the
                    // seek here.
                    if (Length < 0)
                    {
                        throw new InvalidOperationException("Length is zero or positive value!");
                    }

                    var oldPosition = Position;
                    var realOffset = base.Seek(offset, origin);

                    if (oldPosition != realOffset)
                    {
                        // The field is cleared before Dispose runs, so a throwing Dispose still
                        // leaves no stale response kept.
                        var sourceStream = _sessionStream;
                        _sessionStream = null;
                        sourceStream?.Dispose();
                    }

                    return realOffset;
                }

                public override void Flush()
                {
                    throw new NotSupportedException();
                }

                public override void SetLength(long value)
                {
                    throw new NotSupportedException();
                }

                public override int Read(byte[] buffer, int offset, int count)
                {
                    if (!CanRead)
                    {
                        throw new InvalidOperationException(Properties.Resources.NotSupported_UnreadableStream);
                    }

                    return ReadInternal(buffer, offset, count);
                }

                /// <summary>
                /// Reads once from the kept response or a new one ranged at Position, then advances
                /// Position by the bytes read. An IOException on the first attempt disposes that
                /// response and retries once with a fresh request; a second IOException propagates.
                /// Failures while opening a request occur outside the try and are not retried.
                /// </summary>
                private int ReadInternal(byte[] buffer, int offset, int count)
                {
                    if (buffer == null)
                    {
                        throw new ArgumentNullException(nameof(buffer));
                    }

                    if (offset < 0)
                    {
                        throw new ArgumentOutOfRangeException(nameof(offset));
                    }

                    if (count < 0)
                    {
                        throw new ArgumentOutOfRangeException(nameof(offset));
                    }

                    if ((buffer.Length < offset + count))
                    {
                        throw new ArgumentOutOfRangeException(nameof(count));
                    }

                    var currentPosition = Position;
                    // Reading Length may send the length request; if the length stays unknown at
                    // -1, every read returns 0 here.
                    if (currentPosition >= Length)
                    {
                        return 0;
                    }

                    long result = 0;
                    var currentTryCount = 0;

                    do
                    {
                        long responseLength;
                        // A kept response always sits at Position, because any seek to another
                        // position has already cleared it.
                        var resultStream = _sessionStream ?? CreateWebResponseStream(_uri, out responseLength, _timeout, currentPosition);
                        try
                        {
                            result = resultStream.CopyStreamTo(buffer, offset, count);
                            IncrementPosition(result);
                            break;
                        }
                        catch (IOException)
                        {
                            if (currentTryCount == 1)
                            {
                                throw;
                            }

                            // continue jumps to the while test, which now holds, so one more
                            // attempt runs after finally has disposed the failed response.
                            currentTryCount = 1;
                            continue;
                        }
                        finally
                        {
                            // Runs on every exit. After a failure, and also after a successful
                            // retry, the response is disposed and not kept, so the next read opens
                            // a new request; after a first-try success it is kept under keep-alive
                            // or disposed otherwise.
                            if (currentTryCount == 1)
                            {
                                _sessionStream = null;
                                resultStream.Dispose();
                            }
                            else
                            {
                                if (_keepAlive)
                                {
                                    _sessionStream = resultStream;
                                }
                                else
                                {
                                    resultStream.Dispose();
                                }
                            }
                        }
                    }
                    while (currentTryCount == 1);

                    return checked((int)result);
                }

                public override void Write(byte[] buffer, int offset, int count)
                {
                    throw new System.NotSupportedException();
                }

                /// <summary>
                /// Opens an unranged response just to read its Content-Length. This happens while
                /// Position is still 0, as Seek and Read both need the length first, so under
                /// keep-alive the body is kept as the session and serves the first read from the
                /// start without another request.
                /// </summary>
                private void TryRequestStreamLength()
                {
                    if (_length >= 0)
                    {
                        return;
                    }

                    var stream = _sessionStream ?? CreateWebResponseStream(_uri, out _length);
                    if (_keepAlive)
                    {
                        _sessionStream = stream;
                    }
                    else
                    {
                        _sessionStream = null;
                        stream.Dispose();
                    }
                }

                /// <summary>
                /// Sends a GET, the HttpWebRequest default, with connection keep-alive and the
                /// timeout in milliseconds; GetResponse throws WebException on an error status. A
                /// non-negative readFrom adds a Range header from that byte onward, and
                /// contentLength is the response's Content-Length, or -1 when the server sends
                /// none.
                /// </summary>
                private static Stream CreateWebResponseStream(Uri uri, out long contentLength, int timeout = 100000, long readFrom = -1)
                {
                    var webRequest = (HttpWebRequest)WebRequest.Create(uri);
                    webRequest.KeepAlive = true;
                    webRequest.Timeout = timeout;

                    if (readFrom >= 0)
                    {
                        webRequest.AddRange(readFrom);
                    }
                    var webResponse = webRequest.GetResponse();

                    contentLength = webResponse.ContentLength;
                    return webResponse.GetResponseStream();
                }
            }
        }

        /// <summary>
        /// Base for streams whose position is pure bookkeeping: Seek and IncrementPosition keep it
        /// within [0, Length], and derived classes read at Position themselves. Seeking is allowed
        /// until Dispose.
        /// </summary>
        internal abstract class VirtualStream : Stream
        {
            private long _currentPosition;
            private bool _canSeek;

            protected VirtualStream()
            {
                _currentPosition = 0;
                _canSeek = true;
            }

            public sealed override bool CanSeek => _canSeek;

            public sealed override long Position
            {
                get => _currentPosition;

                // An unchanged value returns before Seek, so no length lookup or validation runs.
                set
                {
                    if (_currentPosition == value)
                    {
                        return;
                    }

                    Seek(value, SeekOrigin.Begin);
                }
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                if (!CanSeek)
                {
                    throw new System.InvalidOperationException(Properties.Resources.NotSupported_UnseekableStream);
                }

                if (origin == SeekOrigin.Begin && offset < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(offset));
                }

                if (origin == SeekOrigin.End && -offset > Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(offset));
                }

                // Positions are clamped against Length, so a negative, unknown length makes
                // seeking impossible.
                if (Length < 0)
                {
                    throw new InvalidOperationException("Length is zero or positive value!");
                }

                long calculatedPosition;
                switch (origin)
                {
                    case SeekOrigin.Begin:
                        calculatedPosition = offset;
                        break;
                    case SeekOrigin.Current:
                        calculatedPosition = _currentPosition + offset;
                        break;
                    case SeekOrigin.End:
                        // From End the offset is added to the length, as Stream.Seek defines. Example:
                        // Length 1000 with offset -10 gives 990.
                        calculatedPosition = Length + offset;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(origin), origin, null);
                }

                // Results outside [0, Length] are clamped rather than rejected. Example: Position
                // 10 with Current and offset -20 gives 0; Length 1000 with Begin and offset 1500
                // gives 1000.
                if (calculatedPosition < 0)
                {
                    calculatedPosition = 0;
                }
                else if (calculatedPosition > Length)
                {
                    calculatedPosition = Length;
                }

                _currentPosition = calculatedPosition;
                return calculatedPosition;
            }

            /// <summary>
            /// Turning CanSeek off makes Seek, and so any change of Position, throw after disposal.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _canSeek = false;
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// Advances the position after a read, clamped to [0, Length] with Length reread on
            /// each call. Example: Length 1000, Position 990, by 20 gives 1000.
            /// </summary>
            protected void IncrementPosition(long by)
            {
                if (_currentPosition + by > Length)
                {
                    _currentPosition = Length;
                }
                else if (_currentPosition + by < 0)
                {
                    _currentPosition = 0;
                }
                else
                {
                    _currentPosition += by;
                }
            }
        }
    }
}
