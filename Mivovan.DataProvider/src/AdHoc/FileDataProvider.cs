using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mivovan.Core.Services.Container.Constants;
using Mivovan.Core.Services.Container.Interfaces;
using Mivovan.DataProvider.IO;
using Mivovan.DataProvider.Misc;

namespace Mivovan.DataProvider.AdHoc
{
    /// <summary>
    /// Провайдер данных, которые хранит данные в файле.
    /// </summary>
    public class FileDataProvider: DataProvider
    {
        /// <summary>
        /// The container on top of _fileStream. It is null until Init or the opening constructor
        /// succeeds.
        /// </summary>
        private DataStream _dataStream;
        /// <summary>
        /// The underlying file. It is kept so that Dispose can close it as well as _dataStream.
        /// </summary>
        private FileStream _fileStream;

        /// <summary>
        /// Инициализирует объект <see cref="FileDataProvider"/>. Для открытия контейнера используйте <see cref="DataProvider.Init"/>.
        /// </summary>
        public FileDataProvider()
        {
        }

        /// <summary>
        /// Инициализирует объект <see cref="FileDataProvider"/> и открывает контейнер данных.
        /// </summary>
        /// <param name="path">Путь к файлу контейнера данных.</param>
        /// <param name="openMode">Режим открытия (создать новый или открыть существующий).</param>
        /// <param name="accessMode">Режим доступа к контейнеру (для чтения или для записи).</param>
        /// <param name="shareMode">Режим совместного доступа к контейнеру (полностью эксклюзивный, разрешен доступ для чтения, ...).</param>
        /// <param name="cryptKeyForPath">Ключ шифрования пакета в файле (не путать с ключами шифрования отдельных сущностей).</param>
        public FileDataProvider( string path, ContainerOpenMode openMode, ContainerAccessMode accessMode, ContainerShareMode shareMode, byte[] cryptKeyForPath )
        {
            // Opening happens in the constructor, so a failure leaves no object behind. Unlike
            // Init, this path never recreates the container.
            _dataStream = Open( path, openMode, accessMode, shareMode, cryptKeyForPath, out _fileStream );
        }

        /// <summary>
        /// Checks the path, resolves whether a new container is needed, and opens the file. On
        /// success the caller owns the returned stream; on failure the file is closed before the
        /// exception is rethrown.
        /// </summary>
        private static DataStream Open( string path, ContainerOpenMode openMode, ContainerAccessMode accessMode,
            ContainerShareMode shareMode, byte[] cryptKeyForPath, out FileStream stream )
        {
            // A null or empty path is rejected before any file system access.
            if ( string.IsNullOrEmpty( path ) )
                throw new ArgumentException( "Путь не задан." );
            // Invalid characters are caught here, so they give an ArgumentException with this
            // message and not the one FileStream would throw.
            if ( path.IndexOfAny( Path.GetInvalidPathChars() ) >= 0 )
                throw new ArgumentException( "Путь содержит недопустимые знаки." );

            // createFile decides whether DataStream writes a new empty container or reads an
            // existing one.
            bool createFile;
            switch ( openMode )
            {
            case ContainerOpenMode.CreateNew:
                createFile = true;
                break;
            case ContainerOpenMode.OpenOrCreate:
                // Whether the file exists is checked once, before it is opened, so a file created
                // by someone else in between is treated as new.
                createFile = !File.Exists( path );
                break;
            case ContainerOpenMode.Open:
                // Open requires the file to exist; a missing file gives FileNotFoundException and
                // not InvalidDataException, so Init does not recreate it.
                if ( !File.Exists( path ) )
                    throw new FileNotFoundException( "Файл пакета не найден.", path );
                createFile = false;
                break;
            default:
                // Values outside the enum are rejected before any directory or file is created.
                throw new InvalidEnumArgumentException( "openMode", (int) openMode, typeof( ContainerOpenMode ) );
            }

            // The FileStream flags come from the container modes through the ToFileMode,
            // ToFileAccess and ToFileShare extensions.
            var fileMode = openMode.ToFileMode();
            var fileAccess = accessMode.ToFileAccess();
            var fileShare = shareMode.ToFileShare();

            // Directories are created only for a new container. Opening an existing file needs no
            // directory work.
            if ( createFile )
            {
                var dir = Path.GetDirectoryName( path );
                // A bare file name gives an empty directory, and in that case nothing is created.
                if ( !string.IsNullOrEmpty( dir ) && !Directory.Exists( dir ) )
                    Directory.CreateDirectory( dir );
            }

            // The stream is handed out through the out parameter before parsing begins, so it is
            // set even if DataStream.Open throws.
            stream = new FileStream( path, fileMode, fileAccess, fileShare );
            try
            {
                return DataStream.Open( stream, createFile, cryptKeyForPath );
            }
            catch ( Exception )
            {
                // A header that fails to parse must not leave the file locked. Without this close,
                // a retry in Init could not reopen the same path under an exclusive share mode.
                stream.Close();
                throw;
            }
        }

        /// <summary>
        /// Создаваёт поток для указанного элемента контейнера.
        /// </summary>
        /// <param name="entryInformation">Информация элемента.</param>
        /// <param name="accessMode">Режим доступа к потоку (на чтение или запись).</param>
        /// <returns>Созданный поток.</returns>
        public override Stream CreateDataEntryStream( IEntryInformation entryInformation, ContainerAccessMode accessMode )
        {
            return _dataStream.CreateDataEntryStream( entryInformation, accessMode );
        }


        /// <summary>
        /// Инициализирует провайдер данных.
        /// </summary>
        /// <param name="path">Путь к файлу контейнера данных.</param>
        /// <param name="openMode">Режим открытия (создать новый или открыть существующий).</param>
        /// <param name="accessMode">Режим доступа к контейнеру (для чтения или для записи).</param>
        /// <param name="shareMode">Режим совместного доступа к контейнеру (полностью эксклюзивный, разрешен доступ для чтения, ...).</param>
        /// <param name="cryptKeyForPath">Ключ шифрования пакета в файле (не путать с ключами шифрования отдельных сущностей).</param>
        /// <param name="recreateIfFail">Если указвно вместе с <paramref name="openMode"/> = <see cref="ContainerOpenMode.Open"/>, то при невозможности открыть существующий контейнер - создает в его месте новый.</param>
        /// <returns>Синхронизированный провайдер.</returns>
        public override IDataProvider Init( string path, ContainerOpenMode openMode, ContainerAccessMode accessMode,
            ContainerShareMode shareMode, byte[] cryptKeyForPath, bool recreateIfFail )
        {
            // On success this provider is returned wrapped in a new synchronized wrapper. Each
            // call to Init creates a different wrapper with its own lock.
            try
            {
                _dataStream = Open( path, openMode, accessMode, shareMode, cryptKeyForPath, out _fileStream );
                return Synchronized( this );
            }
            catch ( InvalidDataException )
            {
                // Only InvalidDataException (unreadable content) can lead to recreation. Errors
                // such as a missing file or denied access are always rethrown.
                if ( !recreateIfFail )
                    throw;
            }
            // CreateNew writes a fresh container over the unreadable file, so its previous
            // contents are lost. The earlier stream was already closed inside Open.
            _dataStream = Open( path, ContainerOpenMode.CreateNew, accessMode, shareMode, cryptKeyForPath, out _fileStream );
            return Synchronized( this );
        }

        /// <summary>
        /// Возвращает множество информаций о всех элементах контейнера данных.
        /// </summary>
        /// <returns>Множество информаций элементов контейнера данных.</returns>
        public override IEntryInformation[] GetEntryList()
        {
            return _dataStream.GetEntryList();
        }

        /// <summary>
        /// Возвращает множество информаций о всех элементах контейнера данных.
        /// </summary>
        /// <param name="cancellationToken">Передает информацию о необходимости преждевременно завершить операцию.</param>
        /// <param name="progress">Позволяет получать информацию о ходе выполнения операции.</param>
        /// <returns>Множество информаций элементов контейнера данных.</returns>
        public override Task<IEntryInformation[]> GetEntryListAsync( CancellationToken cancellationToken, IProgress<IDataItemDescription<IEntryInformation>> progress )
        {
            return _dataStream.GetEntryListAsync( cancellationToken, progress );
        }

        /// <summary>
        /// Добавляет в открытый контейнер данных документ из файла на жёстком диске.
        /// </summary>
        /// <param name="entryPath">Путь к файлу на жёстком диске.</param>
        /// <returns>Информация о сохраннённом файле.</returns>
        public override IEntryInformation AppendEntry( string entryPath )
        {
            return _dataStream.AppendEntry( entryPath );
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
            return _dataStream.AppendEntryAsync( entryPath, cancellationToken, progress );
        }

        /// <summary>
        /// Удаляет из контейнера данных указанный элемент.
        /// </summary>
        /// <param name="entryInformation">Информация удаляемого элемента.</param>
        public override void DeleteEntry( IEntryInformation entryInformation )
        {
            _dataStream.DeleteEntry( entryInformation );
        }

        /// <summary>
        /// Удаляет из контейнера данных указанный элемент.
        /// </summary>
        /// <param name="entryInformation">Информация удаляемого элемента.</param>
        /// <param name="cancellationToken">Передает информацию о необходимости преждевременно завершить операцию.</param>
        /// <param name="progress">Позволяет получать информацию о ходе выполнения операции.</param>
        public override Task DeleteEntryAsync( IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress )
        {
            return _dataStream.DeleteEntryAsync( entryInformation, cancellationToken, progress );
        }

        /// <summary>
        /// Установить указанный атрибут пакета.
        /// </summary>
        /// <param name="bundleAttribute">Атрибут пакета.</param>
        /// <param name="attributes">Новое значение атрибута</param>
        public override void SetBundleAttrubute( ContainerAttribute bundleAttribute, byte[] attributes )
        {
            _dataStream.SetBundleAttrubute( bundleAttribute, attributes );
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
            return _dataStream.SetBundleAttrubuteAsync( bundleAttribute, attribute, cancellationToken, progress );
        }

        /// <summary>
        /// Возвращает указанный атрибут пакета.
        /// </summary>
        /// <param name="bundleAttribute">Атрибут пакета.</param>
        /// <returns>Значение атрибута.</returns>
        public override byte[] GetBundleAttribute( ContainerAttribute bundleAttribute )
        {
            return _dataStream.GetBundleAttribute( bundleAttribute );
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
            return _dataStream.GetBundleAttributeAsync( bundleAttribute, cancellationToken, progress );
        }

        /// <summary>
        /// Установить значение атрибута сущности.
        /// </summary>
        /// <param name="entryInformation">Информация элемента.</param>
        /// <param name="attrubutes">Атрибуты элемента.</param>
        public override void SetEntryAttributes( IEntryInformation entryInformation, byte[] attrubutes )
        {
            _dataStream.SetEntryAttribute( entryInformation, attrubutes );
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
            return _dataStream.SetEntryAttributeAsync( entryInformation, attrubute, cancellationToken, progress );
        }

        /// <summary>
        /// Возвращает значение атрибута сущности.
        /// </summary>
        /// <param name="entryInformation">Информация элемента.</param>
        /// <returns>Значение атрибута.</returns>
        public override byte[] GetEntryAttributes( IEntryInformation entryInformation )
        {
            return _dataStream.GetEntryAttribute( entryInformation );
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
            return _dataStream.GetEntryAttributeAsync( entryInformation, cancellationToken, progress );
        }

        /// <summary>
        /// Освобождает открытые ресуросы.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // On the finalizer path nothing is released here. FileStream has its own finalizer.
            if ( !disposing )
                return;
            // Both fields can still be null if the object was constructed but never opened.
            if ( _dataStream != null )
                _dataStream.Dispose();
            // The file is disposed after the container, so any final writes from _dataStream still
            // reach an open file.
            if ( _fileStream != null )
                _fileStream.Dispose();
        }
    }
}
