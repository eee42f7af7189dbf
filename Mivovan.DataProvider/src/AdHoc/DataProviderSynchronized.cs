using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mivovan.Core.Services.Container.Constants;
using Mivovan.Core.Services.Container.Interfaces;

namespace Mivovan.DataProvider.AdHoc
{
    /// <summary>
    /// Синхронизированный провайдер данных.
    /// </summary>
    public class DataProviderSynchronized: DataProvider
    {
        /// <summary>
        /// The wrapped provider does the real work. Every member of this wrapper forwards to it
        /// while holding _syncRoot.
        /// </summary>
        private readonly DataProvider _dataProvider;
        /// <summary>
        /// One private lock object per wrapper, so two wrappers around the same provider do not
        /// exclude each other.
        /// </summary>
        private readonly object _syncRoot;

        /// <summary>
        /// The constructor is internal, so DataProvider.Synchronized and Init are the only ways to
        /// get a wrapper.
        /// </summary>
        internal DataProviderSynchronized( DataProvider dataProvider )
        {
            _dataProvider = dataProvider;
            _syncRoot = new object();
        }

        /// <summary>
        /// Возвращает объект для синхронизации.
        /// </summary>
        public object SyncRoot
        {
            // Callers can lock this object themselves to group several calls into one step that no
            // other caller can interleave.
            get { return _syncRoot; }
        }

        /// <summary>
        /// Возвращает множество информаций о всех элементах контейнера данных.
        /// </summary>
        /// <returns>Множество информаций элементов контейнера данных.</returns>
        public override IEntryInformation[] GetEntryList()
        {
            // Each synchronous call holds the lock for its whole length, so calls from different
            // threads run one after another.
            lock ( _syncRoot )
                return _dataProvider.GetEntryList();
        }

        /// <summary>
        /// Добавляет в открытый контейнер данных документ из файла на жёстком диске.
        /// </summary>
        /// <param name="entryPath">Путь к файлу на жёстком диске.</param>
        /// <returns>Информация о сохраннённом файле.</returns>
        public override IEntryInformation AppendEntry( string entryPath )
        {
            lock ( _syncRoot )
                return _dataProvider.AppendEntry( entryPath );
        }

        /// <summary>
        /// Удаляет из контейнера данных указанный элемент.
        /// </summary>
        /// <param name="entryInformation">Информация удаляемого элемента.</param>
        public override void DeleteEntry( IEntryInformation entryInformation )
        {
            lock ( _syncRoot )
                _dataProvider.DeleteEntry( entryInformation );
        }

        /// <summary>
        /// Установить указанный атрибут пакета.
        /// </summary>
        /// <param name="bundleAttribute">Атрибут пакета.</param>
        /// <param name="attributes">Новое значение атрибута</param>
        public override void SetBundleAttrubute( ContainerAttribute bundleAttribute, byte[] attributes )
        {
            lock ( _syncRoot )
                _dataProvider.SetBundleAttrubute( bundleAttribute, attributes );
        }

        /// <summary>
        /// Возвращает указанный атрибут пакета.
        /// </summary>
        /// <param name="bundleAttribute">Атрибут пакета.</param>
        /// <returns>Значение атрибута.</returns>
        public override byte[] GetBundleAttribute( ContainerAttribute bundleAttribute )
        {
            lock ( _syncRoot )
                return _dataProvider.GetBundleAttribute( bundleAttribute );
        }

        /// <summary>
        /// Установить значение атрибута сущности.
        /// </summary>
        /// <param name="entryInformation">Информация элемента.</param>
        /// <param name="attrubutes">Атрибуты элемента.</param>
        public override void SetEntryAttributes( IEntryInformation entryInformation, byte[] attrubutes )
        {
            lock ( _syncRoot )
                _dataProvider.SetEntryAttributes( entryInformation, attrubutes );
        }

        /// <summary>
        /// Возвращает значение атрибута сущности.
        /// </summary>
        /// <param name="entryInformation">Информация элемента.</param>
        /// <returns>Значение атрибута.</returns>
        public override byte[] GetEntryAttributes( IEntryInformation entryInformation )
        {
            lock ( _syncRoot )
                return _dataProvider.GetEntryAttributes( entryInformation );
        }

        /// <summary>
        /// Создаваёт поток для указанного элемента контейнера.
        /// </summary>
        /// <param name="entryInformation">Информация элемента.</param>
        /// <param name="accessMode">Режим доступа к потоку (на чтение или запись).</param>
        /// <returns>Созданный поток.</returns>
        public override Stream CreateDataEntryStream( IEntryInformation entryInformation, ContainerAccessMode accessMode )
        {
            // The entry stream is wrapped with the same lock object, so reads and writes on it are
            // ordered with provider calls. Only the creation of the stream is done under this
            // lock.
            lock ( _syncRoot )
                return new DataProviderStreamSynchronized( _dataProvider.CreateDataEntryStream( entryInformation, accessMode ), _syncRoot );
        }

        /// <summary>
        /// Инициализирует провайдер данных.
        /// </summary>
        /// <param name="path">Путь к контейнеру данных. Если это файл - то хранилище данных лежит в открываемом файле.</param>
        /// <param name="openMode">Режим открытия (создать новый или открыть существующий).</param>
        /// <param name="accessMode">Режим доступа к контейнеру (для чтения или для записи).</param>
        /// <param name="shareMode">Режим совместного доступа к контейнеру (полностью эксклюзивный, разрешен доступ для чтения, ...).</param>
        /// <param name="cryptKeyForPath">Ключ шифрования пакета в файле (не путать с ключами шифрования отдельных сущностей).</param>
        /// <param name="recreateIfFail">Если указвно вместе с <paramref name="openMode" /> = <see cref="ContainerOpenMode.Open" />, то при невозможности открыть существующий контейнер - создает в его месте новый.</param>
        /// <returns>Синхронизированный провайдер.</returns>
        public override IDataProvider Init( string path, ContainerOpenMode openMode, ContainerAccessMode accessMode, ContainerShareMode shareMode, byte[] cryptKeyForPath, bool recreateIfFail )
        {
            lock ( _syncRoot )
                return _dataProvider.Init( path, openMode, accessMode, shareMode, cryptKeyForPath, recreateIfFail );
        }

        /// <summary>
        /// Возвращает множество информаций о всех элементах контейнера данных.
        /// </summary>
        /// <param name="cancellationToken">Передает информацию о необходимости преждевременно завершить операцию.</param>
        /// <param name="progress">Позволяет получать информацию о ходе выполнения операции.</param>
        /// <returns>Множество информаций элементов контейнера данных.</returns>
        public override Task<IEntryInformation[]> GetEntryListAsync( CancellationToken cancellationToken, IProgress<IDataItemDescription<IEntryInformation>> progress )
        {
            // Here the lock is held only while the task is being created, not while it runs.
            // Unlike the other async members, this one does not keep the lock for the whole
            // operation.
            lock ( _syncRoot )
                return _dataProvider.GetEntryListAsync( cancellationToken, progress );
        }

        /// <summary>
        /// Добавляет в открытый контейнер данных документ из файла на жёстком диске.
        /// </summary>
        /// <param name="entryPath">Путь к файлу на жёстком диске.</param>
        /// <param name="cancellationToken">Передает информацию о необходимости преждевременно завершить операцию.</param>
        /// <param name="progress">Позволяет получать информацию о ходе выполнения операции.</param>
        /// <returns>Информация о сохраннённом файле.</returns>
        public override Task<IEntryInformation> AppendEntryAsync( string entryPath, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress )
        {
            // The lock is taken before the inner operation starts and is released only when that
            // operation finishes. Other callers on this wrapper therefore block for the full
            // duration of the operation.
            // A Monitor must be exited on the thread that entered it, so the lock is taken and
            // released inside one pool task that waits for the inner operation.
            return Task.Run( () =>
            {
                lock ( _syncRoot )
                    return _dataProvider.AppendEntryAsync( entryPath, cancellationToken, progress ).GetAwaiter().GetResult();
            } );
        }

        /// <summary>
        /// Удаляет из контейнера данных указанный элемент.
        /// </summary>
        /// <param name="entryInformation">Информация удаляемого элемента.</param>
        /// <param name="cancellationToken">Передает информацию о необходимости преждевременно завершить операцию.</param>
        /// <param name="progress">Позволяет получать информацию о ходе выполнения операции.</param>
        public override Task DeleteEntryAsync( IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress )
        {
            // The lock is held across the whole deletion, following the same pattern as
            // AppendEntryAsync.
            return Task.Run( () =>
            {
                lock ( _syncRoot )
                    _dataProvider.DeleteEntryAsync( entryInformation, cancellationToken, progress ).GetAwaiter().GetResult();
            } );
        }

        /// <summary>
        /// Установить указанный атрибут пакета.
        /// </summary>
        /// <param name="bundleAttribute">Атрибут пакета.</param>
        /// <param name="attribute">Новое значение атрибута</param>
        /// <param name="cancellationToken">Передает информацию о необходимости преждевременно завершить операцию.</param>
        /// <param name="progress">Позволяет получать информацию о ходе выполнения операции.</param>
        public override Task SetBundleAttrubuteAsync( ContainerAttribute bundleAttribute, byte[] attribute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress )
        {
            // The lock stays taken until the attribute write task completes.
            return Task.Run( () =>
            {
                lock ( _syncRoot )
                    _dataProvider.SetBundleAttrubuteAsync( bundleAttribute, attribute, cancellationToken, progress ).GetAwaiter().GetResult();
            } );
        }

        /// <summary>
        /// Возвращает указанный атрибут пакета.
        /// </summary>
        /// <param name="bundleAttribute">Атрибут пакета.</param>
        /// <param name="cancellationToken">Передает информацию о необходимости преждевременно завершить операцию.</param>
        /// <param name="progress">Позволяет получать информацию о ходе выполнения операции.</param>
        /// <returns>Значение атрибута.</returns>
        public override Task<byte[]> GetBundleAttributeAsync( ContainerAttribute bundleAttribute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress )
        {
            // Reads also hold the lock for their whole duration, so they cannot overlap a write.
            return Task.Run( () =>
            {
                lock ( _syncRoot )
                    return _dataProvider.GetBundleAttributeAsync( bundleAttribute, cancellationToken, progress ).GetAwaiter().GetResult();
            } );
        }

        /// <summary>
        /// Установить значение атрибута сущности.
        /// </summary>
        /// <param name="entryInformation">Информация элемента.</param>
        /// <param name="attrubute">Новое значение атрибута.</param>
        /// <param name="cancellationToken">Передает информацию о необходимости преждевременно завершить операцию.</param>
        /// <param name="progress">Позволяет получать информацию о ходе выполнения операции.</param>
        public override Task SetEntryAttributesAsync( IEntryInformation entryInformation, byte[] attrubute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress )
        {
            // The lock stays taken until the entry attribute write task completes.
            return Task.Run( () =>
            {
                lock ( _syncRoot )
                    _dataProvider.SetEntryAttributesAsync( entryInformation, attrubute, cancellationToken, progress ).GetAwaiter().GetResult();
            } );
        }

        /// <summary>
        /// Возвращает значение атрибута сущности.
        /// </summary>
        /// <param name="entryInformation">Информация элемента.</param>
        /// <param name="cancellationToken">Передает информацию о необходимости преждевременно завершить операцию.</param>
        /// <param name="progress">Позволяет получать информацию о ходе выполнения операции.</param>
        /// <returns>Значение атрибута.</returns>
        public override Task<byte[]> GetEntryAttributesAsync( IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress )
        {
            // The lock stays taken until the entry attribute read task completes.
            return Task.Run( () =>
            {
                lock ( _syncRoot )
                    return _dataProvider.GetEntryAttributesAsync( entryInformation, cancellationToken, progress ).GetAwaiter().GetResult();
            } );
        }

        /// <summary>
        /// Закрывает открытый провайдер данных.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // With disposing false (the finalizer path) other managed objects must not be touched,
            // so nothing is done.
            if ( !disposing )
                return;
            // Disposing the wrapper also disposes the wrapped provider, which means the wrapper
            // owns it.
            _dataProvider.Dispose();
        }

        /// <summary>
        /// A stream that takes the provider's lock on every positional and I/O call. The Can*
        /// properties are read without the lock.
        /// </summary>
        private class DataProviderStreamSynchronized: Stream
        {
            /// <summary>
            /// The entry stream returned by the wrapped provider. Disposing this wrapper disposes it.
            /// </summary>
            private readonly Stream _sourceStream;
            private readonly object _syncRoot;

            public DataProviderStreamSynchronized( Stream source, object syncRoot )
            {
                _sourceStream = source;
                _syncRoot = syncRoot;
            }

            public override bool CanRead
            {
                get { return _sourceStream.CanRead; }
            }

            public override bool CanSeek
            {
                get { return _sourceStream.CanSeek; }
            }

            public override bool CanWrite
            {
                get { return _sourceStream.CanWrite; }
            }

            public override long Length
            {
                // Length and Position take the lock too, because the entry stream may share state
                // with the container that other calls move.
                get { lock ( _syncRoot ) return _sourceStream.Length; }
            }

            public override long Position
            {
                get { lock ( _syncRoot ) return _sourceStream.Position; }
                set { lock ( _syncRoot ) _sourceStream.Position = value; }
            }

            public override void Flush()
            {
                lock ( _syncRoot )
                    _sourceStream.Flush();
            }

            public override long Seek( long offset, SeekOrigin origin )
            {
                lock ( _syncRoot )
                    return _sourceStream.Seek( offset, origin );
            }

            public override void SetLength( long value )
            {
                lock ( _syncRoot )
                    _sourceStream.SetLength( value );
            }

            /// <summary>
            /// Each Read takes the lock separately, so a Seek followed by a Read from another
            /// thread can be interleaved between the two calls.
            /// </summary>
            public override int Read( byte[] buffer, int offset, int count )
            {
                lock ( _syncRoot )
                    return _sourceStream.Read( buffer, offset, count );
            }

            public override void Write( byte[] buffer, int offset, int count )
            {
                lock ( _syncRoot )
                    _sourceStream.Write( buffer, offset, count );
            }

            protected override void Dispose( bool disposing )
            {
                if ( disposing )
                    lock ( _syncRoot )
                        _sourceStream.Dispose();
                base.Dispose( disposing );
            }
        }
    }
}
