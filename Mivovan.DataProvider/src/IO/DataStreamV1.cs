/*
 * Stores a container of entries in one Stream as chains of blocks, each a 16-byte header (payload
 * size, then next block offset, with 0 ending the chain) followed by its payload. The entry table
 * is itself such a chain, starting at the bundle position, and each 48-byte slot holds a flag and
 * the head offsets of four attribute chains. Public operations claim one busy state through
 * Interlocked, then walk or extend chains through DataSource and the header cache in
 * BlockCollection, then release the state. The async forms do that work on a long-running task.
 * TableEntryStream exposes an entry's data chain as a Stream. LoadBundle or InitializeNewBundle
 * must run before the other calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mivovan.Core.Services.Container.Constants;
using Mivovan.Core.Services.Container.Interfaces;
using Mivovan.DataProvider.AdHoc;
using Mivovan.DataProvider.Misc;
using Mivovan.DataProvider.Properties;

namespace Mivovan.DataProvider.IO
{
    internal sealed partial class DataStreamV1 : DataStream
    {
        /// <summary>
        /// Each value picks one of the four head offsets kept in a table slot, at the same index:
        /// EntryData is offset 0, the name or private bundle data is 1, attributes or public bundle
        /// data is 2, and bundle system data is 3. Entries and the bundle entry share slots 1 and
        /// 2, so the meaning depends on which slot is read.
        /// </summary>
        public enum AttributeType
        {
            EntryData = 0,
            EntryNameOrBundlePrivateData = 1,
            EntryAttributeOrBundlePublicData = 2,
            BundleSystemData = 3
        }

        /// <summary>
        /// Stored as an int in _state so that Interlocked can swap it. None means idle. Any other
        /// value names the single operation in progress and appears in the message of the exception
        /// thrown to a second caller.
        /// </summary>
        private enum DataStreamV1State
        {
            None = 0,
            GettingEntryAttribute = 1,
            GettingEntryList = 2,
            AppendingEntry = 3,
            GettingBundleAttribute = 4,
            SetupBundleAttrubute = 5,
            SetupEntryAttributes = 6,
            DeletingEntry = 7,
            ReadingEntry = 8,
            WrittingEntry = 9
        }

        /// <summary>
        /// Builds a version 1 stream over the given Stream. The key is handed on and is used only
        /// when entry paths are turned into bytes and back.
        /// </summary>
        public class DataStreamV1Factory : DataStreamFactory
        {
            public override DataStream Create(Stream stream, byte[] cryptKeyForPathes)
            {
                return new DataStreamV1(stream, cryptKeyForPathes);
            }
        }

        /// <summary>
        /// Размер блока записи - таблицы доступа к записям упаковки
        /// </summary>
        public const int BundleFileEntriesCapacity = 128;

        /// <summary>
        /// The bundle entry has no stored name. This empty path is given to it on load, and to any
        /// listed entry whose data offset points back at the table start.
        /// </summary>
        private const string BundleEntryPath = "";

        /// <summary>
        /// Shared header cache for every chain read or written by this instance. It is built over
        /// the same DataSource as _dataSource.
        /// </summary>
        private readonly BlockCollection _blockCollection;
        /// <summary>
        /// When this key is null or empty, paths go through CryptographyManager in mode None;
        /// otherwise they go through it in Ecb mode. The same choice is made when appending and
        /// when listing.
        /// </summary>
        private readonly byte[] _cryptKeyForPath;
        /// <summary>
        /// Single gateway to the underlying stream. Every seek plus read or write goes through its
        /// lock.
        /// </summary>
        private readonly DataSource _dataSource;

        /// <summary>
        /// Null until LoadBundle or InitializeNewBundle runs. The bundle attribute methods throw
        /// InvalidOperationException while it is null.
        /// </summary>
        private EntryInformation _bundleEntryInformation;
        /// <summary>
        /// Stream offset of the first table block header. Both the table chain and the bundle
        /// entry's data offset start here.
        /// </summary>
        private long _offsetToStream;
        /// <summary>
        /// Holds a DataStreamV1State value. It is an int because Interlocked works on int fields.
        /// </summary>
        private int _state;

        /// <summary>
        /// Nothing is read or written here. The table position and the bundle entry stay unset
        /// until LoadBundle or InitializeNewBundle runs.
        /// </summary>
        private DataStreamV1(Stream stream, byte[] cryptKeyForPath)
        {
            _cryptKeyForPath = cryptKeyForPath;
            _dataSource = new DataSource(stream);
            _blockCollection = new BlockCollection(_dataSource);
        }

        public static int Version
        {
            get { return 1; }
        }

        public override int StreamVersion
        {
            get { return Version; }
        }

        /// <summary>
        /// The returned stream reads and writes the entry's EntryData chain. The access mode is
        /// converted to FileAccess, which sets CanRead and CanWrite. No busy state is claimed here;
        /// each Read and Write of the returned stream claims it for itself.
        /// </summary>
        public override Stream CreateDataEntryStream(IEntryInformation entryInformation, ContainerAccessMode accessMode)
        {
            if (entryInformation == null)
                throw new ArgumentNullException("entryInformation");

            if (!(entryInformation is EntryInformation))
                throw new ArgumentException("Неверно представлен тип entryInformation.");

            return
                new TableEntryStream((EntryInformation)entryInformation, 
                this, 
                AttributeType.EntryData,
                    accessMode.ToFileAccess());
        }

        /// <summary>
        /// Returns the entry's attribute chain as a new array, or null when the entry never had
        /// attributes (offset 0 or less). It reads through the offsets held in the given
        /// EntryInformation, not through a fresh copy of the slot from the stream.
        /// </summary>
        public override byte[] GetEntryAttribute(IEntryInformation entryInformation)
        {
            if (entryInformation == null)
                throw new ArgumentNullException("entryInformation");

            if (!(entryInformation is EntryInformation))
                throw new ArgumentException("Неверно представлен тип entryInformation.");

            CheckNoneAndChangeState(DataStreamV1State.GettingEntryAttribute);
            try
            {
                return GetEntryAttributeInternal((EntryInformation)entryInformation, CancellationToken.None, null);
            }
            finally
            {
                ResetState();
            }
        }

        public override Task<byte[]> GetEntryAttributeAsync(IEntryInformation entryInformation,
            CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            if (entryInformation == null)
                throw new ArgumentNullException("entryInformation");

            if (!(entryInformation is EntryInformation))
                throw new ArgumentException("Неверно представлен тип entryInformation.");

            // Fails early on the caller's thread if busy. The slot is claimed inside the task and
            // freed in the continuation even if the task faults. Reading Result there then
            // rethrows the fault, wrapped in an AggregateException.
            CheckNone();

            // LongRunning asks the default scheduler for a thread of its own rather than a pool
            // thread, since the work blocks on stream I/O. ExecuteSynchronously runs the release
            // on the thread that finished the work.
            return
                Task.Factory.StartNew(() =>
                {
                    CheckNoneAndChangeState(DataStreamV1State.GettingEntryAttribute);
                    return GetEntryAttributeInternal((EntryInformation)entryInformation, cancellationToken,
                        progress);
                },
                    TaskCreationOptions.LongRunning).ContinueWith(
                        (task, o) =>
                        {
                            ResetState();
                            return task.Result;
                        },
                        null,
                        TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Walks the whole table chain and returns every slot that passes IsCorrect and is not
        /// Deleted, except the first slot, which LoadEntryTable skips. Entries come back in table
        /// order with nothing sorted or merged, so two entries with the same path both appear.
        /// </summary>
        public override IEntryInformation[] GetEntryList()
        {
            CheckNoneAndChangeState(DataStreamV1State.GettingEntryList);
            try
            {
                return
                    LoadEntryTable(_offsetToStream,
                        structure => structure.Flags != TableEntryStructure.BundleEntryFlag.Deleted,
                        CancellationToken.None, null);
            }
            finally
            {
                ResetState();
            }
        }

        /// <summary>
        /// Progress receives one DataItemDescription per entry found, numbered from 0. Total is -1
        /// because the entry count is not known in advance.
        /// </summary>
        public override Task<IEntryInformation[]> GetEntryListAsync(CancellationToken cancellationToken,
            IProgress<IDataItemDescription<IEntryInformation>> progress)
        {
            CheckNone();

            return
                Task.Factory.StartNew(() =>
                {
                    CheckNoneAndChangeState(DataStreamV1State.GettingEntryList);
                    return LoadEntryTable(_offsetToStream,
                        structure => structure.Flags != TableEntryStructure.BundleEntryFlag.Deleted,
                        CancellationToken.None,
                        progress);
                },
                    TaskCreationOptions.LongRunning).ContinueWith(
                        (task, o) =>
                        {
                            ResetState();
                            return task.Result;
                        },
                        null,
                        TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Puts the new entry in the first free slot of the first table block, or in a newly
        /// appended table block, then stores the path bytes as the entry's name chain. No check is
        /// made against existing paths, so the same path can be appended twice.
        /// </summary>
        public override IEntryInformation AppendEntry(string entryPath)
        {
            if (entryPath == null)
                throw new ArgumentNullException("entryPath");

            CheckNoneAndChangeState(DataStreamV1State.AppendingEntry);
            try
            {
                return AppendEntryInternal(entryPath, CancellationToken.None, null);
            }
            finally
            {
                ResetState();
            }
        }

        /// <summary>
        /// The path is checked on the caller's thread. The append, including the free slot search,
        /// runs inside the task with the given token.
        /// </summary>
        public override Task<IEntryInformation> AppendEntryAsync(string entryPath, CancellationToken cancellationToken,
            IProgress<IOperationProgressDescription> progress)
        {
            if (entryPath == null)
                throw new ArgumentNullException("entryPath");

            CheckNone();

            return
                Task.Factory.StartNew(() =>
                {
                    CheckNoneAndChangeState(DataStreamV1State.AppendingEntry);
                    return AppendEntryInternal(entryPath, cancellationToken, progress);
                },
                    TaskCreationOptions.LongRunning).ContinueWith(
                        (task, o) =>
                        {
                            ResetState();
                            return task.Result;
                        },
                        null,
                        TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Returns null when the chosen bundle attribute was never written. The read goes through
        /// the offsets held by the bundle entry in memory, not through the slot on disk.
        /// </summary>
        public override byte[] GetBundleAttribute(ContainerAttribute bundleAttribute)
        {
            EntryInformation bundleEntryInformation = _bundleEntryInformation;
            if (bundleEntryInformation == null)
                throw new InvalidOperationException("_bundleEntryInformation is not initialized");

            CheckNoneAndChangeState(DataStreamV1State.GettingBundleAttribute);
            try
            {
                byte[] result;
                TryReadAttribute(bundleEntryInformation.TableEntryStructure, BundleAttributeToAttribute(bundleAttribute),
                    out result, CancellationToken.None, null);

                return result;
            }
            finally
            {
                ResetState();
            }
        }

        public override Task<byte[]> GetBundleAttributeAsync(ContainerAttribute bundleAttribute,
            CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            EntryInformation bundleEntryInformation = _bundleEntryInformation;
            if (bundleEntryInformation == null)
                throw new InvalidOperationException("_bundleEntryInformation is not initialized");

            CheckNone();

            // Read on the caller's thread, so the task works with the bundle entry as it was at
            // the time of the call.
            TableEntryStructure tableEntryStructure = bundleEntryInformation.TableEntryStructure;
            return
                Task.Factory.StartNew(() =>
                {
                    CheckNoneAndChangeState(DataStreamV1State.GettingBundleAttribute);
                    byte[] result;
                    TryReadAttribute(tableEntryStructure, BundleAttributeToAttribute(bundleAttribute),
                        out result, cancellationToken, progress);

                    return result;
                },
                    TaskCreationOptions.LongRunning).ContinueWith(
                        (task, o) =>
                        {
                            ResetState();
                            return task.Result;
                        },
                        null,
                        TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Private, Public and System map to slots 1, 2 and 3 of the bundle entry. A write
        /// overwrites the existing chain from its first byte and appends only what does not fit.
        /// Block sizes are never reduced, so stored bytes past the end of a shorter value stay in
        /// the chain.
        /// </summary>
        public override void SetBundleAttrubute(ContainerAttribute bundleAttribute, byte[] attributes)
        {
            if (attributes == null)
                throw new ArgumentNullException("attributes");

            EntryInformation bundleEntryInformation = _bundleEntryInformation;
            if (bundleEntryInformation == null)
                throw new InvalidOperationException("_bundleEntryInformation is not initialized");

            CheckNoneAndChangeState(DataStreamV1State.SetupBundleAttrubute);
            try
            {
                // With a null seekable, writing starts at offset 0 of the chain head. An empty
                // array writes no bytes, and when the attribute had no chain, its slot is
                // rewritten with the same offset.
                WriteBlockData(null, bundleEntryInformation, BundleAttributeToAttribute(bundleAttribute),
                    attributes, 0, attributes.Length, CancellationToken.None, null);
            }
            finally
            {
                ResetState();
            }
        }

        /// <summary>
        /// Uses the same slot mapping as the synchronous form. Here the array must hold at least
        /// one byte, and that is checked before any state is touched.
        /// </summary>
        public override Task SetBundleAttrubuteAsync(ContainerAttribute bundleAttribute, byte[] attributes,
            CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            if (attributes == null)
                throw new ArgumentNullException("attributes");

            if (attributes.Length == 0)
                throw new ArgumentException("attributes must be filled.");

            EntryInformation bundleEntryInformation = _bundleEntryInformation;
            if (bundleEntryInformation == null)
                throw new InvalidOperationException("_bundleEntryInformation is not initialized");

            CheckNone();

            return
                Task.Factory.StartNew(
                    () =>
                    {
                        CheckNoneAndChangeState(DataStreamV1State.SetupBundleAttrubute);
                        WriteBlockData(null, bundleEntryInformation, BundleAttributeToAttribute(bundleAttribute),
                            attributes, 0, attributes.Length, cancellationToken, progress);
                    },
                    TaskCreationOptions.LongRunning).ContinueWith(
                        (task, o) =>
                        {
                            ResetState();
                        },
                        null,
                        TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Writes into slot 2 of the entry, its attribute chain, starting at the chain's first
        /// byte. The first write creates the chain and stores its head in the entry's slot on disk.
        /// </summary>
        public override void SetEntryAttribute(IEntryInformation entryInformation, byte[] attributes)
        {
            if (entryInformation == null)
                throw new ArgumentNullException("entryInformation");

            if (attributes == null)
                throw new ArgumentNullException("attributes");

            if (attributes.Length == 0)
                throw new ArgumentException("attributes must be filled.");

            if (!(entryInformation is EntryInformation))
                throw new ArgumentException("Неверно представлен тип entryInformation.");

            // All validation runs before this claim, so bad arguments never change the busy state.
            CheckNoneAndChangeState(DataStreamV1State.SetupEntryAttributes);
            try
            {
                WriteBlockData(null, (EntryInformation)entryInformation,
                    AttributeType.EntryAttributeOrBundlePublicData, attributes, 0, attributes.Length,
                    CancellationToken.None, null);
            }
            finally
            {
                ResetState();
            }
        }

        /// <summary>
        /// Behaves like SetEntryAttribute, but the work runs on a long-running task and the busy
        /// state is released in its continuation.
        /// </summary>
        public override Task SetEntryAttributeAsync(IEntryInformation entryInformation, byte[] attributes,
            CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            if (entryInformation == null)
                throw new ArgumentNullException("entryInformation");

            if (attributes == null)
                throw new ArgumentNullException("attributes");

            if (attributes.Length == 0)
                throw new ArgumentException("attributes must be filled.");

            if (!(entryInformation is EntryInformation))
                throw new ArgumentException("Неверно представлен тип entryInformation.");

            CheckNone();

            return
                Task.Factory.StartNew(() =>
                {
                    CheckNoneAndChangeState(DataStreamV1State.SetupEntryAttributes);
                    WriteBlockData(null, (EntryInformation)entryInformation,
                        AttributeType.EntryAttributeOrBundlePublicData, attributes, 0, attributes.Length,
                        cancellationToken, progress);
                },
                    TaskCreationOptions.LongRunning).ContinueWith(
                        (task, o) =>
                        {
                            ResetState();
                        },
                        null,
                        TaskContinuationOptions.ExecuteSynchronously);
        }

        // ReSharper disable once CSharpWarnings::CS1591
        public override void DeleteEntry(IEntryInformation entryInformation)
        {
            // Deletion rewrites only the entry's table slot. No block header or payload is
            // changed, and the caller's EntryInformation still carries the old offsets.
            if (entryInformation == null)
                throw new ArgumentNullException("entryInformation");
            if (!(entryInformation is EntryInformation))
                throw new ArgumentException("Неверно представлен тип entryInformation.");

            // A deleted slot keeps its table position but gets a fresh Deleted entry with all
            // offsets set to 0. The old data chains are left unreachable in the stream.
            if (((EntryInformation)entryInformation).EntryInformationStreamOffset < 0)
                throw new ArgumentException("entryInformation содержит недопустимое значение.");

            CheckNoneAndChangeState(DataStreamV1State.DeletingEntry);
            try
            {
                // The Deleted flag lets AppendEntryInternal reuse this slot.
                var tableEntryStructure = new TableEntryStructure(TableEntryStructure.BundleEntryFlag.Deleted);

                // The slot offset comes from the EntryInformation, so an entry obtained from an
                // earlier listing is deleted at the slot it was read from.
                _dataSource.WriteTableEntryStructure(tableEntryStructure,
                    ((EntryInformation)entryInformation).EntryInformationStreamOffset);
            }
            finally
            {
                ResetState();
            }
        }

        public override Task DeleteEntryAsync(IEntryInformation entryInformation, CancellationToken cancellationToken,
            IProgress<IOperationProgressDescription> progress)
        {
            if (entryInformation == null)
                throw new ArgumentNullException("entryInformation");
            if (!(entryInformation is EntryInformation))
                throw new ArgumentException("Неверно представлен тип entryInformation.");

            CheckNone();

            return
                Task.Factory.StartNew(() =>
                {
                    CheckNoneAndChangeState(DataStreamV1State.DeletingEntry);
                    var tableEntryStructure = new TableEntryStructure(TableEntryStructure.BundleEntryFlag.Deleted);

                    _dataSource.WriteTableEntryStructure(tableEntryStructure,
                        ((EntryInformation)entryInformation).EntryInformationStreamOffset);
                },
                    TaskCreationOptions.LongRunning).ContinueWith(
                        (task, o) =>
                        {
                            ResetState();
                            // The single 0-of-0 report follows the release of the busy state.
                            if (progress != null) progress.Report(default(OperationProgressDescription));
                        },
                        null,
                        TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Reads only the first table block and keeps the first slot there that is System and
        /// passes IsCorrect; any earlier Deleted or ExistsFile slot is passed over. The bundle
        /// entry then gets that slot's stream offset and the empty path.
        /// </summary>
        protected internal override void LoadBundle(long position)
        {
            if (position < 0)
                throw new ArgumentOutOfRangeException("position", "position must be positive or zero value.");

            // The first table block lives at position. Its first slot is the System entry that
            // describes the bundle.
            _offsetToStream = position;

            // The path callback returns the empty path, so no name chain is read for the bundle.
            IEntryInformation[] infos =
                ReadEntryInformation(new Seekable(_offsetToStream), 0, 1,
                    structure => structure.Flags == TableEntryStructure.BundleEntryFlag.System,
                    structure => BundleEntryPath, CancellationToken.None, null);

            // Also reached when position is at or past the stream end, because the chain walk then
            // finds no block.
            if (infos.Length == 0)
                throw new InvalidDataException("Информация о bundle не прочитана. Данные имеют неверный формат.");

            _bundleEntryInformation = (EntryInformation)infos[0];
        }

        /// <summary>
        /// When position is the current stream end, the walk from it finds no block, so the table
        /// block header is appended exactly there and the slots follow its 16 bytes. With an empty
        /// stream and position 0, the header goes at 0 and the System slot sits at 16.
        /// </summary>
        protected internal override void InitializeNewBundle(long position)
        {
            if (position < 0)
                throw new ArgumentOutOfRangeException("position", "position must be positive or zero value.");

            _offsetToStream = position;

            // Every offset except EntryData stays 0, so a new bundle starts with no private,
            // public or system data.
            var tableEntryStructure = new TableEntryStructure(TableEntryStructure.BundleEntryFlag.System);

            // The bundle's data offset points at the table itself. LoadEntryTable relies on this
            // to name that entry with the empty bundle path.
            tableEntryStructure.SetOffsetFor(AttributeType.EntryData, _offsetToStream);

            long firstEntryOffset;

            // Exactly one entry is given, so 127 Deleted slots fill the rest of the block.
            AppendEmptyEntryTable(null, position, new[] { tableEntryStructure }, out firstEntryOffset);

            // firstEntryOffset is where the first table slot was written, which is where the
            // System entry now sits.
            _bundleEntryInformation = new EntryInformation(tableEntryStructure, firstEntryOffset, BundleEntryPath);
        }

        /// <summary>
        /// DataSource.Close does not close the wrapped Stream, so the Stream given to the factory
        /// stays open after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            _dataSource.Close();
        }

        /// <summary>
        /// Runs with the busy state already claimed by the caller. A Deleted slot in a later table
        /// block is not reused; in that case the table grows instead.
        /// </summary>
        private IEntryInformation AppendEntryInternal(string entryPath, CancellationToken cancellationToken,
            IProgress<IOperationProgressDescription> progress)
        {
            bool useCrypt = _cryptKeyForPath != null && _cryptKeyForPath.Length != 0;

            byte[] bytePath;
            using (var cryptographyManager = new CryptographyManager(_cryptKeyForPath,
                useCrypt
                    ? CryptographyManager.Mode.Ecb
                    : CryptographyManager.Mode.None, Encoding.Default))
            {
                bytePath = cryptographyManager.GetBytes(entryPath);
            }

            var tableEntryStructure = new TableEntryStructure(TableEntryStructure.BundleEntryFlag.ExistsFile);

            var seekable = new Seekable(_offsetToStream);
            // Looks for the first deleted slot in the first table block so that it can be reused
            // before the table is grown.
            IEntryInformation[] existingEntries = ReadEntryInformation(seekable, 0, 1,
                structure => structure.Flags == TableEntryStructure.BundleEntryFlag.Deleted,
                structure => BundleEntryPath, cancellationToken, null);

            // Cancellation during the scan returns null before anything is written, so the table
            // is left unchanged.
            if (cancellationToken.IsCancellationRequested)
                return null;
            
            // ToBytes runs GetBytes on this local struct, which also creates its offsets and
            // reserved arrays. The EntryInformation built later copies the struct but shares that
            // offsets array, so the name chain head set through it is kept.
            byte[] tableEntryStructureBytes = tableEntryStructure.ToBytes();

            long resultEntryOffset;
            if (existingEntries.Length != 0)
            {
                // An existing slot is overwritten in place, so the table does not grow.
                resultEntryOffset = ((EntryInformation)existingEntries.FirstOrDefault()).EntryInformationStreamOffset;

                _dataSource.WriteTableEntryStructure(tableEntryStructure,
                    resultEntryOffset);
            }
            else
            {
                long firstEntryOffset;
                // No free slot was found, so a new table block of 128 empty entries is linked onto
                // the table chain.
                AppendEmptyEntryTable(seekable, _offsetToStream, null,
                    out firstEntryOffset);

                // удаление работает со статичными блоками значений, для добавления новой записи блок записи нужного значения уже создан, вернём указатель в начало блока.
                // Не сбрасываем значение PreviousDataOffset, поскольку, имеет значение, что будет дальше написано и, получается, что данные сместятся.
                seekable.PopPosition();

                // The new entry is written over the first slot of the table block that was just
                // appended, at the seekable's restored position.
                WriteBlockData(seekable, seekable.DataBlockOffset, tableEntryStructureBytes, 0,
                    tableEntryStructureBytes.Length, out resultEntryOffset,
                    CancellationToken.None, progress);
            }

            // resultEntryOffset is the stream offset of the slot the entry was written to. The
            // returned EntryInformation is what later calls need in order to reach this entry.
            var entryInformationAfterWritting = new EntryInformation(tableEntryStructure, resultEntryOffset, entryPath);

            // The name is written after the entry exists on disk, because WriteBlockData stores
            // the name's chain offset back into that entry.
            WriteBlockData(null, entryInformationAfterWritting,
                AttributeType.EntryNameOrBundlePrivateData, bytePath, 0, bytePath.Length, CancellationToken.None, progress);

            // Reached only when both the entry and its name were written. A cancelled append
            // returns earlier and sends no report.
            if (progress != null) progress.Report(default(OperationProgressDescription));
            return entryInformationAfterWritting;
        }

        /// <summary>
        /// result stays null, and null is returned, when the entry has no attribute chain.
        /// </summary>
        private byte[] GetEntryAttributeInternal(EntryInformation entryInformation, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            TableEntryStructure tableEntryStructure = entryInformation.TableEntryStructure;
            byte[] result;
            TryReadAttribute(tableEntryStructure, AttributeType.EntryAttributeOrBundlePublicData, out result, cancellationToken, progress);
            return result;
        }

        #region DataStreamV1State
        /// <summary>
        /// Only reads the state and does not claim it. A call can therefore pass here and still
        /// lose the claim later.
        /// </summary>
        private void CheckNone()
        {
            CheckState(DataStreamV1State.None);
        }

        /// <summary>
        /// Atomically claims the single operation slot. It throws if any other operation is already
        /// running.
        /// </summary>
        private void CheckNoneAndChangeState(DataStreamV1State newState)
        {
            // Stores newState only when the current value is None; the returned old value tells
            // whether this call won. Example: while GettingEntryList runs, curState is 2 and the
            // exception names GettingEntryList.
            int curState = Interlocked.CompareExchange(ref _state, (int)newState, (int)DataStreamV1State.None);
            if (curState != (int)DataStreamV1State.None)
                throw new InvalidOperationException(string.Format("Необходимо дождаться завершения выполняемой операции. Текущее состояние: {0}", (DataStreamV1State)curState));
        }

        /// <summary>
        /// CompareExchange with an impossible comparand (MinValue) never stores anything. It is
        /// used only to read _state atomically.
        /// </summary>
        private void CheckState(DataStreamV1State state)
        {
            int curState = Interlocked.CompareExchange(ref _state, _state, Int32.MinValue);
            if (curState != (int)state)
                throw new InvalidOperationException(string.Format("Необходимо дождаться завершения выполняемой операции. Текущее состояние: {0}", curState));
        }

        /// <summary>
        /// Writes None unconditionally, whatever operation held the state.
        /// </summary>
        private void ResetState()
        {
            Interlocked.Exchange(ref _state, (int)DataStreamV1State.None);
        }
        #endregion

        #region TableEntryStructure
        // Проверяет таблицу данных на целостность и пригодность для использования.
        private static bool IsCorrect(DataSource dataSource, TableEntryStructure tableEntryStructure)
        {
            // Rejects undefined flags, and rejects any of the first three offsets that lies
            // outside the range from 0 up to the stream length; the BundleSystemData offset is not
            // checked. With a 1000-byte stream, an offset of 999 passes and 1000 fails. In an
            // empty stream every slot fails, since 0 is not below a size of 0.
            long dataSourceSize = dataSource.Size;
            if (!Enum.IsDefined(typeof (TableEntryStructure.BundleEntryFlag), tableEntryStructure.Flags))
                return false;

            long entryDataOffset = tableEntryStructure.GetOffsetFor(AttributeType.EntryData);
            if (entryDataOffset < 0 || entryDataOffset >= dataSourceSize)
                return false;

            long entryAttributeOrBundlePublicDataOffset =
                tableEntryStructure.GetOffsetFor(AttributeType.EntryAttributeOrBundlePublicData);
            if (entryAttributeOrBundlePublicDataOffset < 0 || entryAttributeOrBundlePublicDataOffset >= dataSourceSize)
                return false;

            long entryNameOrBundlePrivateDataOffset =
                tableEntryStructure.GetOffsetFor(AttributeType.EntryNameOrBundlePrivateData);
            if (entryNameOrBundlePrivateDataOffset < 0 || entryNameOrBundlePrivateDataOffset >= dataSourceSize)
                return false;

            return true;
        }

        /// <summary>
        /// Maps the public container attribute to a slot index. EntryData is never chosen, so
        /// bundle attribute calls cannot reach the offset that points at the table chain.
        /// </summary>
        private static AttributeType BundleAttributeToAttribute(ContainerAttribute bundleAttribute)
        {
            switch (bundleAttribute)
            {
                case ContainerAttribute.Private:
                    return AttributeType.EntryNameOrBundlePrivateData;
                case ContainerAttribute.Public:
                    return AttributeType.EntryAttributeOrBundlePublicData;
                case ContainerAttribute.System:
                    return AttributeType.BundleSystemData;
                default:
                    throw new ArgumentOutOfRangeException("bundleAttribute", bundleAttribute, null);
            }
        }

        /// <summary>
        /// Writes a full table block of 128 entries. The given entries come first and the rest of
        /// the slots are filled with Deleted entries, so they can be reused later. Passing more
        /// than 128 entries gives a negative fill count, and Enumerable.Range throws.
        /// </summary>
        private void AppendEmptyEntryTable(Seekable seekable, long startBlockOffset,
            TableEntryStructure[] appendTableEntryStructures, out long firstEntryOffset)
        {
            // Example: one System entry gives 128 - 1 = 127 Deleted slots, and a null array gives
            // 128.
            int emptyEntryCount = BundleFileEntriesCapacity -
                                  (appendTableEntryStructures == null ? 0 : appendTableEntryStructures.Length);

            TableEntryStructure[] tableEntryStructures =
                (appendTableEntryStructures ?? Enumerable.Empty<TableEntryStructure>()).Concat(
                    Enumerable.Range(0, emptyEntryCount)
                        .Select(index => new TableEntryStructure(TableEntryStructure.BundleEntryFlag.Deleted))).ToArray();

            WriteEntryTable(seekable, startBlockOffset, tableEntryStructures, out firstEntryOffset);
        }

        /// <summary>
        /// Serializes every slot into one buffer and writes it as a single chain write.
        /// firstEntryOffset receives the stream offset of the first byte of slot 0.
        /// </summary>
        private void WriteEntryTable(Seekable seekable, long startBlockOffset,
            TableEntryStructure[] tableEntryStructureList, out long firstEntryOffset)
        {
            // Every entry takes a fixed SizeOf bytes, so entry i sits at byte i * SizeOf of the
            // block.
            var bytes = new byte[TableEntryStructure.SizeOf * tableEntryStructureList.Length];

            int offset = 0;
            foreach (TableEntryStructure tableEntryStructure in tableEntryStructureList)
            {
                tableEntryStructure.GetBytes(ref bytes, offset);
                offset += TableEntryStructure.SizeOf;
            }

            // Written through the chain writer with the table's head, so existing table bytes are
            // overwritten first and only the remainder is appended.
            WriteBlockData(seekable, startBlockOffset, bytes, 0, bytes.Length, out firstEntryOffset,
                CancellationToken.None, null);
        }

        /// <summary>
        /// The property returns a copy of the struct. The new offset reaches the entry, and the
        /// slot written next, through the offsets array that the copies share.
        /// </summary>
        private void WriteAndChangeTableEntryStructure(EntryInformation entryInformation, AttributeType attributeType,
            long newOffset)
        {
            entryInformation.TableEntryStructure.SetOffsetFor(attributeType, newOffset);
            _dataSource.WriteTableEntryStructure(entryInformation.TableEntryStructure,
                entryInformation.EntryInformationStreamOffset);
        }
        #endregion

        #region BlockStructure
        /// <summary>
        /// The header is written to disk first and only then replaced in the cache, so later walks
        /// use the new size and next pointer without rereading the stream.
        /// </summary>
        private void WriteAndChangeBlockStructure(BlockInformation blockInformation, long newNextBlockOffset,
            long newSize)
        {
            long blockOffset = blockInformation.BlockOffset;
            var blockStructure = new BlockStructure(newSize, newNextBlockOffset);
            _dataSource.WriteBundleBlock(blockOffset, blockStructure);
            _blockCollection.ChangeBlock(blockOffset, blockStructure);
        }
        #endregion

        #region DataStream BundleBlocks Methods
        /// <summary>
        /// Resolves the head of the chain for an attribute, either from the seekable's current
        /// block or from the table entry, and writes into it. When no chain existed yet (offset
        /// &lt;= 0), the table entry is updated on disk with the offset of the newly created head.
        /// </summary>
        private void WriteBlockData(Seekable seekable, EntryInformation entryInformation, AttributeType attributeType,
            byte[] buffer, long bufferOffset, long count, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            // Example: a fresh TableEntryStream on an empty attribute has block offset 0, so the
            // head from the slot is used instead. That head is also 0, so a new chain is created.
            long startBlockOffset = seekable != null && seekable.DataBlockOffset > 0
                ? seekable.DataBlockOffset
                : entryInformation.TableEntryStructure.GetOffsetFor(attributeType);

            // A positive offset means the chain already exists and its head does not move. Only an
            // empty attribute needs its table entry rewritten.
            bool requiredUpadateEntryInformation = startBlockOffset > 0;
            long blockOffset;
            WriteBlockData(seekable, ref startBlockOffset, buffer, bufferOffset, count, out blockOffset, cancellationToken, progress);

            // Example: for an attribute with offset 0, the inner write appends a block at, say,
            // stream offset 5000 and returns 5000 through startBlockOffset, and that value then
            // goes into the slot.
            if (!requiredUpadateEntryInformation)
            {
                WriteAndChangeTableEntryStructure(entryInformation, attributeType, startBlockOffset);
            }
        }

        /// <summary>
        /// Passes a copy of startBlockOffset by ref, so a newly created head is dropped here and
        /// only beginDataOffset reaches the caller.
        /// </summary>
        private void WriteBlockData(Seekable seekable, long startBlockOffset, byte[] buffer, long bufferOffset, long count, out long beginDataOffset, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            WriteBlockData(seekable, ref startBlockOffset, buffer, bufferOffset, count, out beginDataOffset, cancellationToken, progress);
        }

        /// <summary>
        /// Writes count bytes of buffer into the chain that starts at startBlockOffset, overwriting
        /// the existing payload first. Whatever is left over is appended either by growing the last
        /// block or by linking a new block. When the chain did not exist (startBlockOffset &lt;=
        /// 0), the offset of the new block is returned through startBlockOffset. beginDataOffset
        /// receives the stream offset of the first byte written, or -1 when count is 0.
        /// </summary>
        private void WriteBlockData(Seekable seekable, ref long startBlockOffset, byte[] buffer, long bufferOffset,
            long count, out long beginDataOffset, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            if (count == 0)
            {
                beginDataOffset = -1;
                return;
            }
            beginDataOffset = -1;

            // Only a seekable can start the write in the middle of a block. With a null seekable,
            // the first block is written from its first byte.
            long dataOffsetInBlock = seekable == null ? 0 : seekable.DataOffsetInBlock;
            // The MemoryStream wraps the caller's slice without copying it. Its Position counts
            // the bytes taken so far, and the int casts limit one call to an int-range offset and
            // count.
            using (var bufferMemoryStream = new MemoryStream(buffer, (int)bufferOffset, (int)count))
            {
                BlockInformation lastBlockInformation = null;
                long totalTransferredBytes = 0;
                if (startBlockOffset > 0)
                {
                    // Читаем существующий блок данных
                    foreach (BlockInformation blockInformation in _blockCollection.Enumerate(startBlockOffset))
                    {
                        lastBlockInformation = blockInformation;
                        // The payload begins right after the block header. dataOffsetInBlock
                        // applies only to the first block visited and is reset to 0 for the blocks
                        // after it.
                        long startDataPositionForRead = blockInformation.BlockOffsetEnd + dataOffsetInBlock;
                        // Example: a 100-byte block entered at in-block offset 30 gives 70 bytes
                        // to overwrite, starting 30 bytes after the header. A block entered at or
                        // past its end gives 0 and is skipped.
                        long dataBlockSize = blockInformation.Size - dataOffsetInBlock;
                        if (dataBlockSize > 0)
                        {
                            // Records where this block's write begins as the saved position. A
                            // PushPosition further down replaces it when bytes remain.
                            if (seekable != null)
                                seekable.SetPrevious(blockInformation.BlockOffset, seekable.DataOffset,
                                    dataOffsetInBlock, startDataPositionForRead);

                            ReadWriteByteCallback readWriteCallback;
                            if (progress == null)
                            {
                                readWriteCallback = null;
                            }
                            else
                            {
                                // Copied per block so that the callback adds the bytes of earlier
                                // blocks. For example, after 70 bytes in the first block, 5 bytes
                                // into the second report 75 of count.
                                long currentTransferredBytes = totalTransferredBytes;
                                readWriteCallback = (currentBytesTranferred, currentBytesCount) =>
                                    {
                                        progress.Report(new TransferProgressDescription(currentTransferredBytes +
                                                                                        currentBytesTranferred, count));
                                    };
                            }

                            // Написали блок данных и получили прочитанные байты.
                            long bytesWritten = _dataSource.WriteData(startDataPositionForRead, bufferMemoryStream,
                                dataBlockSize, readWriteCallback);

                            totalTransferredBytes += bytesWritten;

                            // Set by the first block that takes bytes, so it marks where the
                            // overwritten data begins.
                            if (beginDataOffset == -1)
                                beginDataOffset = startDataPositionForRead;

                            // Advances the cursor in all three coordinates by the bytes just
                            // written.
                            if (seekable != null)
                                seekable.SetDataPosition(seekable.DataOffset + bytesWritten,
                                    dataOffsetInBlock + bytesWritten, startDataPositionForRead + bytesWritten);
                        }

                        // Only the first block is written from the middle. Every later block is
                        // written from its start.
                        dataOffsetInBlock = 0;

                        // Once every byte is written, the walk stops and no later block is
                        // visited.
                        if (bufferMemoryStream.Position == bufferMemoryStream.Length)
                            break;

                        // Breaking on cancellation ends only the overwrite walk. The code below
                        // still appends the bytes left in the buffer.
                        if (cancellationToken.IsCancellationRequested)
                            break;

                        dataOffsetInBlock = 0;
                    }
                }

                // False when no chain existed or the walk found no block, for example when the
                // head offset lies at the stream end.
                bool existsLastBlockInformation = lastBlockInformation != null;

                // Есть ещё данные для записи.
                if (bufferMemoryStream.Position < bufferMemoryStream.Length)
                {
                    // Example: writing 150 bytes into a chain that holds 100 leaves 50 to append.
                    long bytesNeedAppend = bufferMemoryStream.Length - bufferMemoryStream.Position;

                    // A block can only be grown in place when the stream is positioned at its end.
                    // Otherwise the extra bytes would overlap data stored after the last block, so
                    // a new block is linked instead.
                    if (_dataSource.Eof & existsLastBlockInformation)
                    {
                        // Saves the position reached by the overwrite walk. It replaces what
                        // SetPrevious stored, so a later PopPosition returns here.
                        if (seekable != null)
                            seekable.PushPosition();

                        // AppendData seeks to the end of the stream before copying. Growing the
                        // last block is therefore only correct when its payload is the last thing
                        // in the stream.
                        _dataSource.AppendData(bufferMemoryStream, bytesNeedAppend, out beginDataOffset);

                        // The cursor moves forward by the appended bytes and stays in the grown
                        // last block. For example, 100 bytes already in the block plus 50 appended
                        // give a header size of 150 and an in-block offset of 150.
                        if (seekable != null)
                            seekable.SetPosition(seekable.DataOffset + bytesNeedAppend, lastBlockInformation.BlockOffset,
                                seekable.DataOffsetInBlock + bytesNeedAppend,
                                seekable.StreamDataOffset + bytesNeedAppend);

                        // NextBlock is written as 0 here, so the grown block still ends the chain.
                        WriteAndChangeBlockStructure(lastBlockInformation, 0,
                            bytesNeedAppend + lastBlockInformation.Size);
                    }
                    else
                    {
                        if (seekable != null)
                            seekable.PushPosition();

                        // The new header states exactly the bytes left and ends the chain with a
                        // next offset of 0.
                        var appendBlockStructure = new BlockStructure(bytesNeedAppend, 0);
                        long appendBlockOffset;
                        // The header is appended before the payload so that the payload lands
                        // directly after the header, as BlockOffsetEnd expects.
                        _dataSource.AppendBundleBlock(appendBlockStructure, out appendBlockOffset);
                        // Cached right away, so the next walk of this chain does not read the
                        // header back from the stream.
                        _blockCollection.AddBlockToCache(appendBlockOffset, appendBlockStructure);

                        // The stream already sits at its end after the header write, so the offset
                        // returned is the payload start, the header offset plus 16. It replaces
                        // any beginDataOffset set during the overwrite walk.
                        _dataSource.AppendData(bufferMemoryStream, bytesNeedAppend, out beginDataOffset);

                        // If there was no existing chain, the new block becomes its head, and the
                        // caller stores this offset in the table entry.
                        if (startBlockOffset <= 0)
                            startBlockOffset = appendBlockOffset;

                        // After appending, the cursor sits at the end of the new block. Its
                        // in-block offset equals the block size, and its stream offset is the
                        // header offset plus 16 plus that size.
                        if (seekable != null)
                            seekable.SetPosition(seekable.DataOffset + bytesNeedAppend, appendBlockOffset,
                                bytesNeedAppend, appendBlockOffset + BlockStructure.SizeOf + bytesNeedAppend);

                        // This links the previous tail to the new block. It keeps the old size and
                        // only changes the next pointer.
                        if (existsLastBlockInformation)
                            WriteAndChangeBlockStructure(lastBlockInformation, appendBlockOffset,
                                lastBlockInformation.Size);
                    }
                }
            }
        }

        /// <summary>
        /// Flushes the underlying stream under the DataSource lock. TableEntryStream.Flush and its
        /// Dispose both call it.
        /// </summary>
        private void Flush()
        {
            _dataSource.Flush();
        }

        #region Reading methods

        /// <summary>
        /// Yields table entries block by block from the seekable's chain. When a count is given, at
        /// most ceil(count / 128) blocks are read per call. For example, a count of 1 reads 1 block
        /// and a count of 129 reads 2. With no count, the whole rest of the chain is read in one
        /// call.
        /// </summary>
        private IEnumerable<TableEntryStructure> EnumerateEntryDescription(Seekable seekable,
            int? countOfEntryDescription)
        {
            if (seekable == null)
                throw new ArgumentNullException("seekable");

            const int from = 0;
            // A null count compares as false here, so only an explicit value of 0 or less throws.
            if (countOfEntryDescription <= from)
                throw new ArgumentOutOfRangeException("countOfEntryDescription", "countOfEntryDescription must be great then 0");

            long bufferMemory;

            byte[] buffer;
            // Each call resumes at the seekable's current block and in-block offset, so successive
            // calls move through the chain. A call that reads 0 bytes ends the loop.
            while ((bufferMemory = ReadBlockData(seekable, out buffer,
                countOfEntryDescription == null ? null : (int?)Math.Ceiling(countOfEntryDescription.Value / (float)BundleFileEntriesCapacity))) > 0)
            {
                // Splits the bytes read into SizeOf-byte slots in order, so slot i of a call
                // starts at byte i × 48 of that read.
                foreach (
                    TableEntryStructure tableEntryStructure in
                        SpecialStructureConverter.FromBytes<TableEntryStructure>(buffer, (int)bufferMemory,
                            TableEntryStructure.SizeOf))
                {
                    yield return tableEntryStructure;
                }
            }
        }

        /// <summary>
        /// A from value of 1 skips the first table slot, where InitializeNewBundle puts the bundle
        /// entry. The callback gives the empty path to any entry whose data offset equals the table
        /// start and null to all others, so the others have their name chain read.
        /// </summary>
        private IEntryInformation[] LoadEntryTable(long offsetOfFirstEntryTableBlock,
            Predicate<TableEntryStructure> searchPredicate, CancellationToken cancellationToken,
            IProgress<IDataItemDescription<IEntryInformation>> progress)
        {
            return
                ReadEntryInformation(new Seekable(offsetOfFirstEntryTableBlock), 1, null, searchPredicate,
                    structure =>
                        structure.GetOffsetFor(AttributeType.EntryData) != offsetOfFirstEntryTableBlock
                            ? null
                            : BundleEntryPath, cancellationToken, progress);
        }

        /// <summary>
        /// Reads a whole attribute chain into a new array. It returns false with data null when the
        /// attribute was never written, and true with the bytes otherwise.
        /// </summary>
        private bool TryReadAttribute(TableEntryStructure tableEntryStructure, AttributeType attribute, out byte[] data, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            Contract.Result<bool>();
            data = null;
            long offset = tableEntryStructure.GetOffsetFor(attribute);
            // An offset of 0 or less means the attribute was never written, so data stays null.
            if (offset <= 0)
                return false;

            // A chain that exists but gives no bytes is treated as corrupt.
            if (ReadBlockData(null, offset, ref data, 0, null, null, cancellationToken, progress) == 0)
                throw new InvalidDataException("Неожиданное завершение потока. Невозможно прочитать данные.");
            return true;
        }

        /// <summary>
        /// Lists up to countEntryInformation table entries that pass IsCorrect and searchPredicate,
        /// skipping the first from of them. getPathCallback may supply a path. When it returns
        /// null, the path is read from the name attribute and decoded, or decrypted when a key is
        /// set. The offset of each entry is the stream position of its own slot in the table chain.
        /// </summary>
        private IEntryInformation[] ReadEntryInformation(Seekable seekable, int from, int? countEntryInformation,
            Predicate<TableEntryStructure> searchPredicate, Func<TableEntryStructure, string> getPathCallback, CancellationToken cancellationToken,
            IProgress<IDataItemDescription<IEntryInformation>> progress)
        {
            var result = new List<IEntryInformation>();
            bool useCrypt = _cryptKeyForPath != null && _cryptKeyForPath.Length != 0;
            using (var cryptographyManager = new CryptographyManager(_cryptKeyForPath,
                    useCrypt ? CryptographyManager.Mode.Ecb : CryptographyManager.Mode.None,
                    Encoding.Default))
            {
                // index counts only the entries returned and is what progress reports, while
                // slotIndex counts every slot read.
                int index = 0;
                // Slots are counted before Skip and Where, so slotIndex is the place of the current
                // entry in the table; the chain map turns it into a stream offset.
                BlockSeekInformation tableSeekInformation = BlockGetBundleBlockSeekInfoFor(_blockCollection, seekable.DataBlockOffset);
                int slotIndex = -1;
                foreach (
                    TableEntryStructure tableEntryStructure in
                        EnumerateEntryDescription(seekable, countEntryInformation)
                            .Select(t => { slotIndex++; return t; })
                            .Skip(from)
                            .Where(t => IsCorrect(_dataSource, t) && (searchPredicate == null || searchPredicate(t)))
                            .Take(countEntryInformation == null ? int.MaxValue : countEntryInformation.Value)
                            .TakeWhile(s => !cancellationToken.IsCancellationRequested))
                {
                    // A non-null path from the callback means the name chain is not read.
                    string path = getPathCallback == null ? null : getPathCallback(tableEntryStructure);

                    byte[] bytePath;
                    // The name is read with cancellation but without progress. When the entry has
                    // no name chain, path stays null.
                    if (path == null && TryReadAttribute(tableEntryStructure, AttributeType.EntryNameOrBundlePrivateData, out bytePath, cancellationToken, null))
                        path = cryptographyManager.GetString(bytePath);

                    long slotOffsetInBlock;
                    BlockInformation slotBlock;
                    long slotStreamOffset;
                    // Example: with a first table block of 128 slots of 48 bytes, slot 130 lies at
                    // logical offset 6240, which is 96 bytes into the second block. Its stream
                    // offset is that block's payload start plus 96.
                    GetForwardOffset((long)slotIndex * TableEntryStructure.SizeOf, tableSeekInformation,
                        out slotOffsetInBlock, out slotBlock, out slotStreamOffset);
                    var entryInformation = new EntryInformation(tableEntryStructure, slotStreamOffset, 
                        path);

                    result.Add(entryInformation);

                    // Once the token is cancelled, reports stop, and TakeWhile ends the loop
                    // before the next slot.
                    if (!cancellationToken.IsCancellationRequested && progress != null)
                        progress.Report(new DataItemDescription<IEntryInformation>(entryInformation, index,
                            countEntryInformation ?? -1));

                    index++;
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Reads whole blocks from the seekable's current block into a new array.
        /// enumerateBlockCount limits how many blocks this call takes.
        /// </summary>
        private long ReadBlockData(Seekable seekable, out byte[] buffer, int? enumerateBlockCount)
        {
            buffer = null;
            return ReadBlockData(seekable, seekable.DataBlockOffset, ref buffer, 0, null, enumerateBlockCount, CancellationToken.None, null);
        }

        /// <summary>
        /// Reads from the chain at startBlockOffset into buffer at bufferOffset. The amount read is
        /// the smaller of count and the buffer length, whichever of them is given. When neither is
        /// given, every block of the chain is read, limited by enumerateBlockCount, into a growing
        /// buffer that is returned through buffer. The return value is the number of bytes read,
        /// and it is 0 if cancellation was already requested on entry.
        /// </summary>
        private long ReadBlockData(Seekable seekable, long startBlockOffset, ref byte[] buffer, long bufferOffset,
            long? count, int? enumerateBlockCount, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            if (cancellationToken.IsCancellationRequested)
                return 0;

            long toRead = -1;
            bool bufferIsNotNull = buffer != null;
            bool countHasValue = count != null;
            bool hasData = true;

            // Example: a 100-byte buffer with a count of 40 reads at most 40 bytes. A count of 40
            // with no buffer reads 40 bytes into a new 40-byte array. A 100-byte buffer alone
            // reads up to 100 bytes.
            if (bufferIsNotNull && countHasValue)
            {
                toRead = Math.Min(buffer.Length, count.Value);
            }
            else if (countHasValue)
            {
                toRead = count.Value;
            }
            else if (bufferIsNotNull)
            {
                toRead = buffer.Length;
            }
            else
            {
                // With neither limit set, the temporary buffer grows with each block read.
                hasData = false;
            }

            // A requested length of zero reads nothing, so no block is visited.
            if (hasData && toRead == 0) return 0;

            long readed = 0;
            long needToRead = toRead;
            // Only the first block visited starts at the seekable's in-block offset.
            long dataOffsetInBlock = seekable == null ? 0 : seekable.DataOffsetInBlock;
            // A given buffer is wrapped, so bytes land directly in the caller's array, which
            // cannot grow.
            using (MemoryStream memoryStream = bufferIsNotNull
                    ? new MemoryStream(buffer)
                    : new MemoryStream())
            {
                // Если значения не было, не фиксируем длину временного буфера.
                if (hasData)
                    memoryStream.SetLength(needToRead);

                // Writing into the buffer starts at bufferOffset.
                memoryStream.Seek(bufferOffset, SeekOrigin.Begin);

                bool breakMainLoop = false;
                // Take bounds the number of blocks visited when a block count is given.
                foreach (BlockInformation blockInformation in _blockCollection.Enumerate(startBlockOffset).Take(enumerateBlockCount == null ? int.MaxValue : enumerateBlockCount.Value))
                {

                    // Each visited block becomes the seekable's block, together with the in-block
                    // offset at which it is entered.
                    if (seekable != null)
                        seekable.SetBlockPosition(blockInformation.BlockOffset, dataOffsetInBlock);


                    // This break is checked after SetBlockPosition so the seekable already points
                    // at the next block. When reading stops exactly at the end of a block, the
                    // next read then starts from the following block.
                    if (breakMainLoop)
                        break;

                    long startDataPositionForRead = blockInformation.BlockOffsetEnd + dataOffsetInBlock;
                    long dataBlockSize = blockInformation.Size - dataOffsetInBlock;
                    if (dataBlockSize > 0)
                    {
                        // Example: 100 bytes left in the block, 40 bytes of room left in the
                        // buffer and 40 still needed give 40. With no limit, the whole rest of the
                        // block is read.
                        long bytesToRead = hasData
                            ? Math.Min(Math.Min(dataBlockSize, memoryStream.Length - memoryStream.Position),
                                needToRead)
                            : dataBlockSize;

                        // Saves where this block's read begins.
                        if (seekable != null)
                            seekable.SetPrevious(blockInformation.BlockOffset, seekable.DataOffset,
                                dataOffsetInBlock, startDataPositionForRead);

                        ReadWriteByteCallback readWriteCallback;
                        if (progress == null)
                        {
                            readWriteCallback = null;
                        }
                        else
                        {
                            long currentTransferredBytes = readed;
                            readWriteCallback = (currentBytesTranferred, currentBytesCount) =>
                            {
                                // When no total is known, each report sets the total to the bytes
                                // read so far plus this block's share.
                                progress.Report(new TransferProgressDescription(currentTransferredBytes + currentBytesTranferred, toRead == -1 ? (currentTransferredBytes + bytesToRead) : toRead));
                            };
                        }

                        // Copies from the stream into the memory stream at its current position
                        // and returns how many bytes moved.
                        long bytesRead = _dataSource.ReadData(startDataPositionForRead, memoryStream,
                            bytesToRead, readWriteCallback);

                        readed += bytesRead;

                        // needToRead has a meaning only when a limit exists.
                        if (hasData)
                            needToRead -= bytesRead;

                        // The cursor advances by the bytes read, in all three coordinates.
                        if (seekable != null)
                            seekable.SetDataPosition(seekable.DataOffset + bytesRead,
                                dataOffsetInBlock + bytesRead, startDataPositionForRead + bytesRead);

                        // A short copy means the underlying stream ran out, so the loop stops
                        // instead of skipping into the next block.
                        if (bytesRead != bytesToRead)
                            break;
                    }

                    dataOffsetInBlock = 0;
                    // Stops on cancellation or once the buffer is full. With no limit, the loop
                    // runs to the end of the chain or to the block count.
                    if (cancellationToken.IsCancellationRequested || hasData && memoryStream.Position == memoryStream.Length)
                    {
                        // Without a seekable there is no cursor to carry into the next block, so
                        // the loop ends at once.
                        if (seekable == null) break;

                        breakMainLoop = true;

                        // The loop continues for one more block only when the read ended exactly
                        // at the block boundary, so the seekable can move to the following block.
                        if (seekable.DataOffsetInBlock != blockInformation.Size)
                            break;
                    }
                    else
                    {
                        dataOffsetInBlock = 0;
                    }
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    // On cancellation, the buffer is trimmed to what was actually read, so callers
                    // do not see trailing zeros.
                    memoryStream.SetLength(readed);
                }

                // When the caller passed no buffer, the collected bytes are handed back as a new
                // array.
                if (buffer == null)
                {
                    memoryStream.Position = 0;
                    buffer = memoryStream.ToArray();
                }

                // This count can be below the requested amount when the chain ends first.
                return readed;
            }
        }

        #region Block Seek Information
        /// <summary>
        /// Shared zero-length arrays used for every empty attribute, so no new arrays are allocated
        /// for one.
        /// </summary>
        private static readonly long[] EmptyLongArray = new long[0];
        private static readonly BlockInformation[] EmptyBlockInformationArray = new BlockInformation[0];

        /// <summary>
        /// Builds the prefix table for one attribute chain of an entry, starting from the head
        /// stored in the entry's slot struct.
        /// </summary>
        private static BlockSeekInformation BlockGetBundleBlockSeekInfoFor(BlockCollection blockCollection,
            EntryInformation entryInformation, AttributeType attribute)
        {
            if (entryInformation == null)
                throw new ArgumentNullException("entryInformation");

            long startBlockOffset = entryInformation.TableEntryStructure.GetOffsetFor(attribute);
            // An empty attribute gets zero-length arrays, so Count is 0, the data length is 0 and
            // the start block is 0.
            if (startBlockOffset <= 0)
                return new BlockSeekInformation(EmptyLongArray, EmptyBlockInformationArray);

            return BlockGetBundleBlockSeekInfoFor(blockCollection, startBlockOffset);
        }

        /// <summary>
        /// Builds a prefix-sum table for a chain. Element i is the logical data offset where block
        /// i starts, and a final element holds the total length, paired with a null block. For
        /// example, blocks of 10, 5 and 7 bytes give 0, 10, 15, 22.
        /// </summary>
        private static BlockSeekInformation BlockGetBundleBlockSeekInfoFor(BlockCollection blockCollection,
            long startBlockOffset)
        {
            if (blockCollection == null)
                throw new ArgumentNullException("blockCollection");

            var startBlockOffsets = new List<long>();
            var blockInformations = new List<BlockInformation>();

            // Running total of the sizes of the blocks before the current one.
            long startBlockOffsetCounter = 0;

            foreach (BlockInformation blockInformation in blockCollection.Enumerate(startBlockOffset))
            {
                startBlockOffsets.Add(startBlockOffsetCounter);
                blockInformations.Add(blockInformation);
                startBlockOffsetCounter += blockInformation.Size;
            }
            // The final pair is added unconditionally, so a walk that finds no block still yields
            // one pair, 0 with a null block.
            startBlockOffsets.Add(startBlockOffsetCounter);
            blockInformations.Add(null);

            return new BlockSeekInformation(startBlockOffsets.ToArray(), blockInformations.ToArray());
        }

        private static long BlockGetDataLength(BlockSeekInformation blockSeekInformation)
        {
            if (blockSeekInformation == null)
                throw new ArgumentNullException("blockSeekInformation");

            long[] lengthToBlockList = blockSeekInformation.LengthToBlockList;
            // The last prefix entry is the total data length.
            return blockSeekInformation.Count == 0 ? 0 : lengthToBlockList.Last();
        }

        private static long BlockGetStartBlockOffset(BlockSeekInformation blockSeekInformation)
        {
            if (blockSeekInformation == null)
                throw new ArgumentNullException("blockSeekInformation");

            // Count is one more than the number of blocks, so a single element here holds the null
            // sentinel, not a block.
            return blockSeekInformation.BlockList.Length == 0
                ? 0
                : blockSeekInformation.BlockList[0].BlockOffset;
        }

        /// <summary>
        /// Moves the seekable to a logical offset in one attribute chain and returns that offset.
        /// Each accepted origin saves the current position first. Because negative offsets are
        /// rejected, Current only moves forward and End accepts only 0.
        /// </summary>
        private static long BlockSeekTo(long offset, SeekOrigin seekOrigin, BlockSeekInformation blockSeekInformation,
            Seekable seekable)
        {
            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset");
            // Values outside SeekOrigin are rejected before the switch.
            if (!Enum.IsDefined(typeof (SeekOrigin), seekOrigin))
                throw new InvalidEnumArgumentException("seekOrigin", (int) seekOrigin, typeof (SeekOrigin));
            if (blockSeekInformation == null)
                throw new ArgumentNullException("blockSeekInformation");
            if (seekable == null)
                throw new ArgumentNullException("seekable");

            long newOffset;
            long offsetInBlock;
            BlockInformation block;
            long streamDataOffset;
            switch (seekOrigin)
            {
                case SeekOrigin.Begin:
                    seekable.PushPosition();
                    newOffset = GetForwardOffset(offset, blockSeekInformation, out offsetInBlock, out block,
                        out streamDataOffset);
                    break;
                case SeekOrigin.Current:
                    seekable.PushPosition();
                    newOffset = GetCurrentOffset(offset, seekable.DataOffset, blockSeekInformation, out offsetInBlock,
                        out block, out streamDataOffset);
                    break;
                case SeekOrigin.End:
                    seekable.PushPosition();
                    newOffset = GetBackwardOffset(offset, blockSeekInformation, out offsetInBlock, out block,
                        out streamDataOffset);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("seekOrigin", seekOrigin, null);
            }

            // Throws a NullReferenceException on an empty stream, because the block is null there.
            seekable.SetPosition(newOffset, block.BlockOffset, offsetInBlock, streamDataOffset);
            return newOffset;
        }

        /// <summary>
        /// Maps a logical offset to its block and to the offset inside that block, using a binary
        /// search over the prefix table. Offsets up to and including the data length are accepted.
        /// </summary>
        private static long GetForwardOffset(long offset, BlockSeekInformation blockSeekInformation,
            out long offsetInBlock, out BlockInformation block, out long streamDataOffset)
        {
            // Example: with the prefix table 0, 10, 15, 22, the data length is 22, so an offset of
            // 23 throws ArgumentException.
            long dataLength = BlockGetDataLength(blockSeekInformation);
            if (offset > dataLength)
                throw new ArgumentException(string.Format("Смещение {0} не может быть больше длины данных {1}.",
                    offset, dataLength));

            // An exact hit on the final sentinel, meaning offset equals the length, is moved back
            // to the last real block so that block is never null.
            int blockIndex = Array.BinarySearch(blockSeekInformation.LengthToBlockList, offset);
            if (blockIndex < 0)
            {
                // An insertion point of 0 would mean an offset before the first block.
                if (blockIndex == -1)
                    throw new InvalidOperationException("Неверное смещение.");

                // A miss returns the complement of the insertion point. Subtracting one selects
                // the block that contains the offset. For example, 12 in 0, 10, 15, 22 gives ~2 -
                // 1 = 1.
                blockIndex = ~blockIndex - 1;
            }
            else if (blockIndex == blockSeekInformation.LengthToBlockList.Length - 1)
            {
                // Example: 22 hits the final pair at index 3 and becomes block 2 with an in-block
                // offset of 7, which is the end of the last block.
                blockIndex--;
            }

            block = blockSeekInformation.BlockList[blockIndex];
            offsetInBlock = offset - blockSeekInformation.LengthToBlockList[blockIndex];
            // The payload starts right after the 16-byte header. For example, 2 bytes into a block
            // whose header is at stream offset 500 gives 500 + 16 + 2 = 518.
            streamDataOffset = block.BlockOffsetEnd + offsetInBlock;
            return offset;
        }

        private static long GetBackwardOffset(long offset, BlockSeekInformation blockSeekInformation,
            out long offsetInBlock, out BlockInformation block, out long streamDataOffset)
        {
            // The End origin adds offset to the length, so only offset 0 lands inside the data,
            // and GetForwardOffset rejects anything larger.
            return GetForwardOffset(blockSeekInformation.LengthToBlockList.Last() + offset, blockSeekInformation,
                out offsetInBlock, out block, out streamDataOffset);
        }

        /// <summary>
        /// Adds offset to the cursor's logical position. For example, at 5, seeking 3 from Current
        /// lands at 8.
        /// </summary>
        private static long GetCurrentOffset(long offset, long currentOffsetFromBegin,
            BlockSeekInformation blockSeekInformation, out long offsetInBlock, out BlockInformation block,
            out long streamDataOffset)
        {
            return GetForwardOffset(currentOffsetFromBegin + offset, blockSeekInformation, out offsetInBlock,
                out block, out streamDataOffset);
        }
        #endregion

        /// <summary>
        /// Claims the busy state for one read, then reads from the seekable's current block and
        /// in-block offset into buffer at offset. Consecutive reads therefore continue where the
        /// previous one stopped.
        /// </summary>
        private long ReadData(Seekable seekable, BlockSeekInformation blockSeekInformation, byte[] buffer, long offset,
            long count)
        {
            if (blockSeekInformation == null)
                throw new ArgumentNullException("blockSeekInformation");
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset");
            if (count < 0)
                throw new ArgumentOutOfRangeException("count");
            if (buffer.Length < offset + count)
                throw new ArgumentException("Invalid buffer length.");

            CheckNoneAndChangeState(DataStreamV1State.ReadingEntry);
            try
            {
                // A Count of 0 comes only from the empty-attribute arrays, so an attribute with no
                // chain reads 0 bytes without touching the stream.
                if (blockSeekInformation.Count == 0)
                    return 0;

                return ReadBlockData(seekable, seekable.DataBlockOffset, ref buffer, offset, count, null,
                    CancellationToken.None, null);
            }
            finally
            {
                ResetState();
            }
        }
        #endregion

        #region Writing methods

        /// <summary>
        /// Claims the busy state for one write and writes at the seekable's position. When the
        /// attribute has no chain yet, the first write creates one and stores its head in the
        /// entry's slot.
        /// </summary>
        private void WriteData(Seekable seekable, EntryInformation entryInformation, AttributeType attributeType,
            byte[] buffer, int offset, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            if (entryInformation == null)
                throw new ArgumentNullException("entryInformation");

            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset");
            if (count < 0)
                throw new ArgumentOutOfRangeException("count");
            if (buffer.Length < offset + count)
                throw new ArgumentException("Invalid buffer length.");


            CheckNoneAndChangeState(DataStreamV1State.WrittingEntry);
            try
            {
                WriteBlockData(seekable, entryInformation, attributeType, buffer, offset, count, CancellationToken.None, null);
            }
            finally
            {
                ResetState();
            }
        }

        #endregion

        #endregion

        #region Progress descriptions
        /// <summary>
        /// Byte progress for reads and writes; both values must be 0 or more.
        /// </summary>
        private struct TransferProgressDescription : ITransferProgressDescription, IOperationProgressDescription
        {
            private readonly long _currentValue;
            private readonly long _total;

            public TransferProgressDescription(long currentValue, long total)
            {
                if (currentValue < 0)
                    throw new ArgumentOutOfRangeException("currentValue");
                if (total < 0)
                    throw new ArgumentOutOfRangeException("total");

                _currentValue = currentValue;
                _total = total;
            }

            public long CurrentValue
            {
                get { return _currentValue; }
            }

            public long Total
            {
                get { return _total; }
            }
        }

        /// <summary>
        /// Reported once when an append or delete has finished; such an operation counts no bytes,
        /// so only its default (0 of 0) is sent.
        /// </summary>
        private struct OperationProgressDescription : IOperationProgressDescription
        {
            public long CurrentValue
            {
                get { return 0; }
            }

            public long Total
            {
                get { return 0; }
            }
        }

        /// <summary>
        /// Carries one listed item with its index. total is not checked, so -1 can mark an unknown
        /// count.
        /// </summary>
        private struct DataItemDescription<T> : IDataItemDescription<T>, ITransferProgressDescription,
            IOperationProgressDescription
        {
            private readonly long _currentValue;
            private readonly T _item;
            private readonly long _total;

            /// <summary>
            /// currentValue is the item's index among the returned entries.
            /// </summary>
            public DataItemDescription(T item, int currentValue, int total)
            {
                _item = item;
                _currentValue = currentValue;
                _total = total;
            }

            public T Item
            {
                get { return _item; }
            }

            public long CurrentValue
            {
                get { return _currentValue; }
            }

            public long Total
            {
                get { return _total; }
            }
        }
        #endregion

        #region Stream Methods
        /// <summary>
        /// Exposes one attribute chain of an entry as a Stream. Reads and writes share one Seekable
        /// cursor, and seeks go through the prefix table. The table and the cached length are
        /// rebuilt after every write made through this stream.
        /// </summary>
        private class TableEntryStream : Stream
        {
            private readonly AttributeType _attribute;
            private readonly DataStreamV1 _dataStream;
            private readonly EntryInformation _entryInformation;
            private readonly Seekable _seekable;

            /// <summary>
            /// Prefix table of the chain, reused by Seek and Read until the next write rebuilds it.
            /// </summary>
            private BlockSeekInformation _blockSeekInformation;

            private bool _canRead;
            private bool _canWrite;
            private bool _canSeek;
            /// <summary>
            /// Cached data length. Writes made through another stream or call on the same entry do
            /// not update it.
            /// </summary>
            private long _length;

            public TableEntryStream(EntryInformation entryInformation, DataStreamV1 dataStream,
                AttributeType attribute, FileAccess fileAccess)
            {
                if (entryInformation == null)
                    throw new ArgumentNullException("entryInformation");
                if (dataStream == null)
                    throw new ArgumentNullException("dataStream");
                // Writes that create a chain store its head at this slot offset, and the
                // DataSource rejects a negative one.
                if (entryInformation.EntryInformationStreamOffset < 0)
                    throw new ArgumentException("EntryInformation.EntryInformationStreamOffset<0");

                _entryInformation = entryInformation;
                _dataStream = dataStream;
                _attribute = attribute;
                GetOrUpdateBundleBlockSeekInfo();
                // The seekable starts at the first block of the attribute, or at 0 when the
                // attribute is empty.
                _seekable = new Seekable(BlockGetStartBlockOffset(_blockSeekInformation));

                // FileAccess.ReadWrite contains both flags, so it enables both reading and
                // writing.
                _canRead = fileAccess.HasFlag(FileAccess.Read);
                _canWrite = fileAccess.HasFlag(FileAccess.Write);
                // Seeking is allowed whenever some access is granted.
                _canSeek = _canRead || _canWrite;
            }

            public override bool CanRead
            {
                get { return _canRead; }
            }

            public override bool CanSeek
            {
                get { return _canSeek; }
            }

            public override bool CanWrite
            {
                get { return _canWrite; }
            }

            /// <summary>
            /// The sum of block sizes as of construction or of the last write made through this
            /// stream.
            /// </summary>
            public override long Length
            {
                get
                {
                    if (!CanSeek)
                        throw new InvalidOperationException(Resources.NotSupported_UnseekableStream);
                    return _length;
                }
            }

            public override long Position
            {
                // The logical offset in the chain, counted from its first payload byte.
                get { return _seekable.DataOffset; }
                set
                {
                    if (!CanSeek)
                        throw new InvalidOperationException(Resources.NotSupported_UnseekableStream);
                    // Setting the current position again does nothing, so no position is saved.
                    if (_seekable.DataOffset == value)
                        return;
                    Seek(value, SeekOrigin.Begin);
                }
            }

            public override void Flush()
            {
                _dataStream.Flush();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                // Negative offsets are rejected for every origin, so Current cannot move backward.
                if (offset < 0)
                    throw new ArgumentOutOfRangeException("offset");

                return BlockSeekTo(offset, origin, _blockSeekInformation, _seekable);
            }

            public override void SetLength(long value)
            {
                // Chains only grow, so their length cannot be set.
                throw new NotSupportedException();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (!CanRead)
                    throw new InvalidOperationException(Resources.NotSupported_UnreadableStream);

                if (buffer == null)
                    throw new ArgumentNullException("buffer");
                if (offset < 0)
                    throw new ArgumentOutOfRangeException("offset");
                if (count < 0)
                    throw new ArgumentOutOfRangeException("count");
                if (buffer.Length < offset + count)
                    throw new ArgumentException(Resources.Buffer_InvalidBufferLength);

                // Returns fewer than count bytes near the end of the chain, and 0 once the cursor
                // is at its end.
                long read = _dataStream.ReadData(_seekable, _blockSeekInformation, buffer, offset, count);

                return (int)read;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (!CanWrite)
                    throw new InvalidOperationException(Resources.NotSupported_UnwritableStream);

                if (buffer == null)
                    throw new ArgumentNullException("buffer");
                if (offset < 0)
                    throw new ArgumentOutOfRangeException("offset");
                if (count < 0)
                    throw new ArgumentOutOfRangeException("count");
                if (buffer.Length < offset + count)
                    throw new ArgumentException(Resources.Buffer_InvalidBufferLength);

                _dataStream.WriteData(_seekable, _entryInformation, _attribute, buffer, offset, count);
                // Writes may append or link blocks, so the prefix table and length are rebuilt
                // after each write.
                GetOrUpdateBundleBlockSeekInfo();
            }

            /// <summary>
            /// Flushes the shared underlying stream, then turns off read, write and seek so that
            /// later calls throw. The flags are cleared even when Flush throws.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                try
                {
                    if (disposing)
                        Flush();
                }
                finally
                {
                    if (disposing)
                    {
                        _canWrite = false;
                        _canRead = false;
                        _canSeek = false;
                    }
                    base.Dispose(disposing);
                }
            }

            /// <summary>
            /// Called at construction and after each write, so that Seek and Length see any blocks
            /// the write appended.
            /// </summary>
            private void GetOrUpdateBundleBlockSeekInfo()
            {
                _blockSeekInformation = BlockGetBundleBlockSeekInfoFor(_dataStream._blockCollection,
                    _entryInformation, _attribute);
                _length = BlockGetDataLength(_blockSeekInformation);
            }
        }
        #endregion

        #region DataSource
        /// <summary>
        /// Wraps the stream so that each positioning and the read or write that follows run under
        /// one lock. Calls are atomic only one at a time; Eof, for example, reports where the
        /// previous call left the stream.
        /// </summary>
        private class DataSource : IDisposable
        {
            private readonly Stream _stream;
            /// <summary>
            /// Private lock object, so only DataSource methods ever hold it.
            /// </summary>
            private readonly object _readWriteLocker;

            public DataSource(Stream stream)
            {
                _stream = stream;
                _readWriteLocker = new object();
            }

            public long Size
            {
                get
                {
                    lock (_readWriteLocker)
                        return _stream.Length;
                }
            }

            public bool Eof
            {
                get
                {
                    // True when the last operation left the position at or past the end. The
                    // answer depends on which call ran last.
                    lock (_readWriteLocker)
                        return _stream.Position >= _stream.Length;
                }
            }

            // ReSharper disable once CSharpWarnings::CS1591
            public void Dispose()
            {
                Close();
            }

            /// <summary>
            /// The header goes at the current end. offset receives its position, and the stream
            /// ends up just after it.
            /// </summary>
            public long AppendBundleBlock(BlockStructure @struct, out long offset)
            {
                lock (_readWriteLocker)
                {
                    _stream.Seek(0, SeekOrigin.End);
                    offset = _stream.Position;
                    return SpecialStructReadWriter.Write(_stream, @struct);
                }
            }

            /// <summary>
            /// Overwrites the header at the given offset.
            /// </summary>
            public long WriteBundleBlock(long offset, BlockStructure @struct)
            {
                if (offset < 0)
                    throw new ArgumentOutOfRangeException("offset");
                lock (_readWriteLocker)
                {
                    _stream.Position = offset;
                    return SpecialStructReadWriter.Write(_stream, @struct);
                }
            }

            /// <summary>
            /// Copies size bytes from source, starting at its current position, into the stream at
            /// offset, reports progress through the callback and returns what the copy reports.
            /// </summary>
            public long WriteData(long offset, MemoryStream source, long size, ReadWriteByteCallback writeByteCallback)
            {
                if (offset < 0)
                    throw new ArgumentOutOfRangeException("offset");
                if (size < 0)
                    throw new ArgumentOutOfRangeException("size");

                lock (_readWriteLocker)
                {
                    _stream.Position = offset;
                    return source.CopyStreamTo(_stream, size,
                        writeByteCallback == null ? (StreamExtensions.CopyStreamCallback)null : (transferred, bytes) => writeByteCallback(transferred, bytes));
                }
            }

            /// <summary>
            /// Overwrites one 48-byte slot at offset.
            /// </summary>
            public long WriteTableEntryStructure(TableEntryStructure tableEntryStructure, long offset)
            {
                if (offset < 0)
                    throw new ArgumentOutOfRangeException("offset");

                lock (_readWriteLocker)
                {
                    _stream.Position = offset;
                    return SpecialStructReadWriter.Write(_stream, tableEntryStructure);
                }
            }

            /// <summary>
            /// offset receives the stream position before the seek to the end. Callers get the
            /// appended start only when the stream was already at its end.
            /// </summary>
            public long AppendData(MemoryStream source, long size, out long offset)
            {
                if (size < 0)
                    throw new ArgumentOutOfRangeException("size");

                lock (_readWriteLocker)
                {
                    offset = _stream.Position;
                    _stream.Seek(0, SeekOrigin.End);
                    return source.CopyStreamTo(_stream, size, null);
                }
            }

            /// <summary>
            /// Throws InvalidDataException with the offset when no whole header can be read there.
            /// </summary>
            public BlockStructure ReadBundleBlockFrom(long offset)
            {
                if (offset < 0)
                    throw new ArgumentOutOfRangeException("offset");

                lock (_readWriteLocker)
                {
                    BlockStructure blockStructure;
                    if (
                        !SpecialStructReadWriter.TryReadSeek(_stream, offset, BlockStructure.SizeOf,
                            out blockStructure))
                        throw new InvalidDataException(
                            String.Format("Блок по адресу 0x{0:X16} не может быть прочитан, поскольку, данные имеют неверный формат.", offset));

                    return blockStructure;
                }
            }

            /// <summary>
            /// Copies size bytes from the stream at offset into destination at its current
            /// position.
            /// </summary>
            public long ReadData(long offset, MemoryStream destination, long size, ReadWriteByteCallback readByteCallback)
            {
                if (destination == null)
                    throw new ArgumentNullException("destination");
                if (offset < 0)
                    throw new ArgumentOutOfRangeException("offset");
                if (size < 0)
                    throw new ArgumentOutOfRangeException("size");

                lock (_readWriteLocker)
                {
                    _stream.Position = offset;
                    return _stream.CopyStreamTo(destination, size,
                        readByteCallback == null ? (StreamExtensions.CopyStreamCallback)null : (bytesTransferred, expectedBytes) => readByteCallback(bytesTransferred, expectedBytes));
                }
            }

            /// <summary>
            /// Used by BlockEnumerator so that its first Eof check tests the chain's start offset.
            /// </summary>
            public void Seek(long offset)
            {
                if (offset < 0)
                    throw new ArgumentOutOfRangeException("offset");

                lock (_readWriteLocker)
                {
                    _stream.Seek(offset, SeekOrigin.Begin);
                }
            }

            public void Flush()
            {
                lock (_readWriteLocker)
                {
                    _stream.Flush();
                }
            }

            /// <summary>
            /// Does not close the wrapped stream, so ownership stays with the caller.
            /// </summary>
            public void Close()
            {
                GC.SuppressFinalize(this);
            }
        }
        #endregion

        #region BlockCollection
        /// <summary>
        /// Walks block chains through DataSource and keeps every header it reads or writes in a
        /// dictionary keyed by stream offset. Entries are never removed, and headers passed to
        /// ChangeBlock or AddBlockToCache replace the cached ones.
        /// </summary>
        private class BlockCollection
        {
            private readonly ConcurrentDictionary<long, BlockStructure> _cachedBundleBlocks;
            private readonly DataSource _dataSource;

            public BlockCollection(DataSource dataSource)
            {
                if (dataSource == null)
                    throw new ArgumentNullException("dataSource");

                _cachedBundleBlocks = new ConcurrentDictionary<long, BlockStructure>();
                _dataSource = dataSource;
            }

            /// <summary>
            /// Lazy: nothing is read until the result is enumerated, and each enumeration walks the
            /// chain again from its start.
            /// </summary>
            public IEnumerable<BlockInformation> Enumerate(long startBlockOffset)
            {
                return new BlockEnumerator(_cachedBundleBlocks, _dataSource, startBlockOffset);
            }

            /// <summary>
            /// AddOrUpdate makes both methods store the given header whether or not the offset is
            /// already cached.
            /// </summary>
            public void AddBlockToCache(long blockOffset, BlockStructure blockStructure)
            {
                _cachedBundleBlocks.AddOrUpdate(blockOffset, blockStructure, (l, structure) => blockStructure);
            }

            public void ChangeBlock(long blockOffset, BlockStructure newBlockStructure)
            {
                _cachedBundleBlocks.AddOrUpdate(blockOffset, newBlockStructure, (l, structure) => newBlockStructure);
            }

            #region BlockEnumerator
            /// <summary>
            /// An enumerable wrapper, so each GetEnumerator starts a new walk from the same start
            /// offset.
            /// </summary>
            private class BlockEnumerator : IEnumerable<BlockInformation>
            {
                private readonly long _startBlockOffset;
                private readonly DataSource _dataSource;
                private readonly ConcurrentDictionary<long, BlockStructure> _cachedBundleBlocks;

                public BlockEnumerator(ConcurrentDictionary<long, BlockStructure> cachedBundleBlocks,
                    DataSource dataSource, long startBlockOffset)
                {
                    if (cachedBundleBlocks == null)
                        throw new ArgumentNullException("cachedBundleBlocks");
                    if (dataSource == null)
                        throw new ArgumentNullException("dataSource");
                    if (startBlockOffset < 0)
                        throw new ArgumentOutOfRangeException("startBlockOffset");

                    _dataSource = dataSource;
                    _startBlockOffset = startBlockOffset;
                    _dataSource = dataSource;
                    _cachedBundleBlocks = cachedBundleBlocks;
                }

                public IEnumerator<BlockInformation> GetEnumerator()
                {
                    return EnumerateContent(_startBlockOffset);
                }

                System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
                {
                    return GetEnumerator();
                }

                /// <summary>
                /// Walks a block chain from offset. Each header is read from the stream on a cache
                /// miss and is reused afterwards. A chain that loops back to an offset already seen
                /// throws. A next pointer or size that runs past the stream end also throws. The
                /// walk stops after the block whose NextBlock is 0, or early when the stream is at
                /// Eof.
                /// </summary>
                private IEnumerator<BlockInformation> EnumerateContent(long offset)
                {
                    // Only the first Eof check follows this seek. Later checks see the position
                    // left by the last stream operation, such as the caller's own reads and writes
                    // between yields.
                    _dataSource.Seek(offset);

                    BlockStructure blockStructure;
                    var visitedOffsets = new HashSet<long>();

                    do
                    {
                        if (_dataSource.Eof)
                            yield break;

                        // This guards against a corrupt chain that points back into itself, which
                        // would otherwise make the walk run forever.
                        if (!visitedOffsets.Add(offset))
                            throw new InvalidOperationException("Неверные данные бэндл-блока. Цепочка блоков зациклена.");

                        // On a miss the header is read from the stream at offset and cached; a hit
                        // reads nothing.
                        blockStructure = _cachedBundleBlocks.GetOrAdd(offset, offs => _dataSource.ReadBundleBlockFrom(offs));

                        // The size is read again for every block, so growth of the stream during
                        // the walk is taken into account.
                        long dataSourceSize = _dataSource.Size;
                        if (blockStructure.NextBlock < 0 || blockStructure.NextBlock > dataSourceSize)
                            throw new InvalidOperationException("Неверные данные бэндл-блока. Следующий элемент вышел за пределы потока.");

                        // The payload of a block sits right after its header, so Size may not run
                        // past the stream end. For example, with a 1000-byte stream, a block at
                        // 900 and a 16-byte header, Size may be at most 84.
                        if (blockStructure.Size < 0 ||
                            blockStructure.Size > dataSourceSize - offset - BlockStructure.SizeOf)
                            throw new InvalidOperationException("Неверные данные бэндл-блока. Размер блока вышел за пределы потока.");

                        yield return new BlockInformation(blockStructure, offset);

                        // A next offset of 0 ends the chain, because the loop condition checks
                        // NextBlock != 0.
                        if (blockStructure.NextBlock > 0)
                            offset = blockStructure.NextBlock;
                    } while (blockStructure.NextBlock != 0);
                }
            }
            #endregion
        }
        #endregion

        #region EntryInformation
        /// <summary>
        /// Holds the slot contents, the stream offset of the slot and the path. The struct is kept
        /// by value, but its offsets array can be updated through copies.
        /// </summary>
        private class EntryInformation : IEntryInformation
        {
            private readonly long _entryInformationStreamOffset;
            private readonly string _entryPath;
            private readonly TableEntryStructure _tableEntryStructure;

            public EntryInformation(TableEntryStructure tableEntryStructure,
                long entryInformationStreamOffset, string entryPath)
            {
                _tableEntryStructure = tableEntryStructure;
                _entryInformationStreamOffset = entryInformationStreamOffset;
                _entryPath = entryPath;
            }

            public TableEntryStructure TableEntryStructure
            {
                get { return _tableEntryStructure; }
            }

            public long EntryInformationStreamOffset
            {
                get { return _entryInformationStreamOffset; }
            }

            public string Path
            {
                get { return _entryPath; }
            }
        }
        #endregion

        #region Seekable
        /// <summary>
        /// A cursor over one chain. It holds the logical offset from the chain start, the current
        /// block offset and the offset inside that block, and the stream offset, plus one saved
        /// copy of these values. PushPosition and SetPrevious both write the saved copy, so the
        /// later call wins. PopPosition restores the block, logical and in-block offsets but not
        /// the stream offset.
        /// </summary>
        private class Seekable
        {
            private long _dataBlockOffset;
            private long _dataOffset;
            private long _dataOffsetInBlock;
            private long _previousBlockOffset;
            private long _previousDataOffset;
            private long _previousDataOffsetInBlock;

            private long _previousStreamDataOffset;
            private long _streamDataOffset;

            /// <summary>
            /// Starts at logical offset 0 in the given block. A block offset of 0 means the
            /// attribute has no chain yet.
            /// </summary>
            public Seekable(long startBlockOffset)
            {
                if (startBlockOffset < 0)
                    throw new ArgumentOutOfRangeException("startBlockOffset");
                _dataBlockOffset = startBlockOffset;
            }

            public long DataBlockOffset
            {
                get { return _dataBlockOffset; }
            }

            public long DataOffsetInBlock
            {
                get { return _dataOffsetInBlock; }
            }

            public long DataOffset
            {
                get { return _dataOffset; }
            }

            public long StreamDataOffset
            {
                get { return _streamDataOffset; }
            }

            public long PreviousStreamDataOffset
            {
                get { return _previousStreamDataOffset; }
            }

            public void SetDataPosition(long dataOffset, long dataOffsetInBlock, long streamDataOffset)
            {
                if (dataOffset < 0)
                    throw new ArgumentOutOfRangeException("dataOffset");
                if (dataOffsetInBlock < 0)
                    throw new ArgumentOutOfRangeException("dataOffsetInBlock");
                if (streamDataOffset < 0)
                    throw new ArgumentOutOfRangeException("streamDataOffset");

                _dataOffset = dataOffset;
                _dataOffsetInBlock = dataOffsetInBlock;
                _streamDataOffset = streamDataOffset;
            }

            public void SetBlockPosition(long blockOffset, long dataOffsetInBlock)
            {
                if (blockOffset < 0)
                    throw new ArgumentOutOfRangeException("blockOffset");
                if (dataOffsetInBlock < 0)
                    throw new ArgumentOutOfRangeException("dataOffsetInBlock");

                _dataBlockOffset = blockOffset;
                _dataOffsetInBlock = dataOffsetInBlock;
            }

            public void SetPosition(long dataOffset, long blockOffset, long dataOffsetInBlock, long streamDataOffset)
            {
                if (dataOffset < 0)
                    throw new ArgumentOutOfRangeException("dataOffset");
                if (dataOffsetInBlock < 0)
                    throw new ArgumentOutOfRangeException("dataOffsetInBlock");
                if (streamDataOffset < 0)
                    throw new ArgumentOutOfRangeException("streamDataOffset");

                _dataOffset = dataOffset;
                _dataBlockOffset = blockOffset;
                _dataOffsetInBlock = dataOffsetInBlock;
                _streamDataOffset = streamDataOffset;
            }

            public void SetPrevious(long previousBlockOffset, long previousDataOffset, long previousDataOffsetInBlock,
                long previousStreamDataOffset)
            {
                if (previousBlockOffset < 0)
                    throw new ArgumentOutOfRangeException("previousBlockOffset");
                if (previousDataOffset < 0)
                    throw new ArgumentOutOfRangeException("previousDataOffset");
                if (previousDataOffsetInBlock < 0)
                    throw new ArgumentOutOfRangeException("previousDataOffsetInBlock");
                if (previousStreamDataOffset < 0)
                    throw new ArgumentOutOfRangeException("previousStreamDataOffset");

                _previousBlockOffset = previousBlockOffset;
                _previousDataOffset = previousDataOffset;
                _previousDataOffsetInBlock = previousDataOffsetInBlock;
                _previousStreamDataOffset = previousStreamDataOffset;
            }

            /// <summary>
            /// Saves only three coordinates; the saved stream offset stays as SetPrevious last set
            /// it.
            /// </summary>
            public void PushPosition()
            {
                _previousBlockOffset = _dataBlockOffset;
                _previousDataOffset = _dataOffset;
                _previousDataOffsetInBlock = _dataOffsetInBlock;
            }

            public void PopPosition()
            {
                _dataBlockOffset = _previousBlockOffset;
                _dataOffset = _previousDataOffset;
                _dataOffsetInBlock = _previousDataOffsetInBlock;
            }
        }
        #endregion

        #region BlockInformation
        /// <summary>
        /// Pairs a header with its stream offset. The payload begins at BlockOffsetEnd, 16 bytes
        /// after the start of the header.
        /// </summary>
        public class BlockInformation
        {
            private readonly long _blockOffset;
            private BlockStructure _blockStructure;

            public BlockInformation(BlockStructure blockStructure, long blockOffset)
            {
                if (blockOffset < 0)
                    throw new ArgumentOutOfRangeException("blockOffset");
                _blockStructure = blockStructure;
                _blockOffset = blockOffset;
            }

            public long BlockOffset
            {
                get { return _blockOffset; }
            }

            public long BlockOffsetEnd
            {
                get { return _blockOffset + BlockStructure.SizeOf; }
            }

            public long Size
            {
                get { return _blockStructure.Size; }
            }
        }
        #endregion

        #region BlockSeekInformation
        /// <summary>
        /// Two parallel arrays of equal length. For index i they hold the logical offset where
        /// block i starts and that block, and they end with the total length paired with null.
        /// Count includes that final pair.
        /// </summary>
        private class BlockSeekInformation
        {
            private readonly BlockInformation[] _blockList;
            private readonly long[] _lengthToBlockList;
            private readonly int _length;

            public BlockSeekInformation(long[] lengthToBlockList, BlockInformation[] blockList)
            {
                if (lengthToBlockList == null)
                    throw new ArgumentNullException("lengthToBlockList");
                if (blockList == null)
                    throw new ArgumentNullException("blockList");

                if (lengthToBlockList.Length != blockList.Length)
                    throw new ArgumentException("Длины входных массивов должны совпадать.");

                _lengthToBlockList = lengthToBlockList;
                _blockList = blockList;
                _length = _lengthToBlockList.Length;
            }

            public int Count
            {
                get { return _length; }
            }

            public long[] LengthToBlockList
            {
                get { return _lengthToBlockList; }
            }

            public BlockInformation[] BlockList
            {
                get { return _blockList; }
            }
        }
        #endregion

        #region BlockStructure
        /// <summary>
        /// The header is two packed 64-bit values, size then next-block offset. It is written
        /// directly before each payload.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BlockStructure : ISpecialStructure
        {
            private readonly long _size;
            private readonly long _nextBlock;

            private static readonly int _sizeOf;

            public static int SizeOf
            {
                get { return _sizeOf; }
            }

            static BlockStructure()
            {
                // Two packed longs give 16 bytes, the header size that every offset calculation
                // adds.
                _sizeOf = Marshal.SizeOf(typeof(BlockStructure));
            }


            /// <summary>
            /// The header value cannot change after construction; a size change is made by writing
            /// a new header.
            /// </summary>
            public BlockStructure(long size, long nextBlock)
            {
                _size = size;
                _nextBlock = nextBlock;
            }

            public long Size
            {
                get { return _size; }
            }

            public long NextBlock
            {
                get { return _nextBlock; }
            }

            #region ISpecialStructure
            public byte[] ToBytes()
            {
                return SpecialStructureConverter.ToBytes(this);
            }
            #endregion
        }
        #endregion

        #region TableEntryStructure
        /// <summary>
        /// The on-disk layout is one flag byte, four 64-bit attribute offsets and 15 reserved
        /// bytes, packed without padding. Changing any field breaks existing files.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TableEntryStructure : ISpecialStructure
        {
            #region BundleEntryFlag enum
            /// <summary>
            /// System, Deleted and ExistsFile are exclusive values, not flags. A combined value
            /// fails Enum.IsDefined and is rejected as incorrect.
            /// </summary>
            public enum BundleEntryFlag : byte
            {
                System = 0,
                /// <summary>
                /// Free slot. DeleteEntry writes it, it fills unused table slots, and
                /// AppendEntryInternal looks for it to reuse.
                /// </summary>
                Deleted = 1,
                /// <summary>
                /// The flag given to every appended entry.
                /// </summary>
                ExistsFile = 2,
                Encrypted2 = 0x4,
                Encrypted3 = 0x8,
                Encrypted4 = 0x10
            }
            #endregion

            /// <summary>
            /// With Pack 1, this is 1 + 4 × 8 + 15 = 48 bytes per slot.
            /// </summary>
            private static readonly int _sizeOf;
            private const int AttributeOffsetCount = 4;
            private const int ReservedFieldsCount = 15;

            [MarshalAs(UnmanagedType.U1)]
            private readonly BundleEntryFlag _flags;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = AttributeOffsetCount)]
            private long[] _offsets;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ReservedFieldsCount)]
            private byte[] _reserved;
            public static int SizeOf
            {
                get { return _sizeOf; }
            }

            static TableEntryStructure()
            {
                _sizeOf = Marshal.SizeOf(typeof (TableEntryStructure));
            }

            /// <summary>
            /// The default flag is System. Null arrays are allowed and are created lazily, so new
            /// TableEntryStructure(flag) reads every offset as 0. A value that is not a defined
            /// member on its own, such as a combination, throws.
            /// </summary>
            public TableEntryStructure(BundleEntryFlag flag = BundleEntryFlag.System,
                long[] offsets = null, byte[] reserved = null)
            {
                if (!Enum.IsDefined(typeof (BundleEntryFlag), flag))
                    throw new InvalidEnumArgumentException("flag", (int) ((byte) flag), typeof(BundleEntryFlag));

                if (offsets != null && offsets.Length != AttributeOffsetCount)
                    throw new ArgumentException(string.Format("offsets length must be equal to {0}", AttributeOffsetCount));

                if (reserved != null && reserved.Length != ReservedFieldsCount)
                    throw new ArgumentException(string.Format("reserved length must be equal to {0}", ReservedFieldsCount));

                _flags = flag;
                _offsets = offsets;
                _reserved = reserved;
            }

            public BundleEntryFlag Flags
            {
                get { return _flags; }
            }

            private long[] Offsets
            {
                get
                {
                    Contract.Result<long[]>();
                    // A default(TableEntryStructure) has null arrays. They are created lazily so
                    // that offsets read as 0.
                    return (_offsets = _offsets ?? new long[AttributeOffsetCount]);
                }
            }

            private byte[] Reserved
            {
                get
                {
                    Contract.Result<byte[]>();
                    return (_reserved = _reserved ?? new byte[ReservedFieldsCount]);
                }
            }

            /// <summary>
            /// The Offsets index equals the AttributeType value, from 0 to 3.
            /// </summary>
            public void SetOffsetFor(AttributeType attribute, long offset)
            {
                if (!Enum.IsDefined(typeof (AttributeType), attribute))
                    throw new InvalidEnumArgumentException("attribute", (int) attribute, typeof (AttributeType));

                switch (attribute)
                {
                    case AttributeType.EntryData:
                        Offsets[0] = offset;
                        break;
                    case AttributeType.EntryNameOrBundlePrivateData:
                        Offsets[1] = offset;
                        break;
                    case AttributeType.EntryAttributeOrBundlePublicData:
                        Offsets[2] = offset;
                        break;
                    case AttributeType.BundleSystemData:
                        Offsets[3] = offset;
                        break;
                    default:
                        throw new NotSupportedException(string.Format("Attribute code {0} is not supported", (int) attribute));
                }
            }

            public long GetOffsetFor(AttributeType attribute)
            {
                if (!Enum.IsDefined(typeof (AttributeType), attribute))
                    throw new InvalidEnumArgumentException("attribute", (int) attribute, typeof (AttributeType));

                switch (attribute)
                {
                    case AttributeType.EntryData:
                        return Offsets[0];
                    case AttributeType.EntryNameOrBundlePrivateData:
                        return Offsets[1];
                    case AttributeType.EntryAttributeOrBundlePublicData:
                        return Offsets[2];
                    case AttributeType.BundleSystemData:
                        return Offsets[3];
                    default:
                        throw new NotSupportedException(string.Format("Attribute code {0} is not supported", (int) attribute));
                }
            }

            public override string ToString()
            {
                return base.ToString();
            }

            #region ISpecialStructure
            /// <summary>
            /// Starts from a null buffer and returns whatever array GetBytes leaves in it.
            /// </summary>
            public byte[] ToBytes()
            {
                byte[] i = null;
                GetBytes(ref i, 0);
                return i;
            }

            /// <summary>
            /// Example: a 128-slot table buffer of 6144 bytes accepts offset 6096 for the last
            /// slot, while 6100 throws.
            /// </summary>
            public int GetBytes(ref byte[] buffer, int offset)
            {
                if (offset < 0)
                    throw new ArgumentOutOfRangeException("offset");
                if (buffer != null && buffer.Length < offset + SizeOf)
                    throw new ArgumentException("Invalid buffer length.");

                // The arrays must exist before marshalling, because ByValArray expects exactly
                // these lengths.
                _offsets = _offsets ?? new long[AttributeOffsetCount];
                _reserved = _reserved ?? new byte[ReservedFieldsCount];

                return SpecialStructureConverter.GetBytes(this, ref buffer, offset);
            }
            #endregion
        }
        #endregion
    }
}
