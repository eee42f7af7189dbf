using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mivovan.Core.Services.Container.Constants;
using Mivovan.Core.Services.Container.Interfaces;

namespace Mivovan.DataProvider.AdHoc
{
    /// <summary>
    /// Провайдер данных контейнера.
    /// </summary>
    public abstract class DataProvider : IDataProvider, IDisposable
    {
        /// <summary>
        /// Возвращает множество информаций о всех элементах контейнера данных.
        /// </summary>
        /// <returns>Множество информаций элементов контейнера данных.</returns>
        public abstract IEntryInformation[] GetEntryList();

        /// <summary>
        /// Добавляет в открытый контейнер данных документ из файла на жёстком диске.
        /// </summary>
        /// <param name="entryPath">Путь к файлу на жёстком диске.</param>
        /// <returns>Информация о сохраннённом файле.</returns>
        public abstract IEntryInformation AppendEntry(string entryPath);

        /// <summary>
        /// Удаляет из контейнера данных указанный элемент.
        /// </summary>
        /// <param name="entryInformation">Информация удаляемого элемента.</param>
        public abstract void DeleteEntry(IEntryInformation entryInformation);

        /// <summary>
        /// Установить указанный атрибут пакета.
        /// </summary>
        /// <param name="bundleAttribute">Атрибут пакета.</param>
        /// <param name="attributes">Новое значение атрибута</param>
        public abstract void SetBundleAttrubute( ContainerAttribute bundleAttribute, byte[] attributes );

        /// <summary>
        /// Возвращает указанный атрибут пакета.
        /// </summary>
        /// <param name="bundleAttribute">Атрибут пакета.</param>
        /// <returns>Значение атрибута.</returns>
        public abstract byte[] GetBundleAttribute( ContainerAttribute bundleAttribute );

        /// <summary>
        /// Установить значение атрибута сущности.
        /// </summary>
        /// <param name="entryInformation">Информация элемента.</param>
        /// <param name="attrubutes">Атрибуты элемента.</param>
        public abstract void SetEntryAttributes( IEntryInformation entryInformation, byte[] attrubutes );

        /// <summary>
        /// Возвращает значение атрибута сущности.
        /// </summary>
        /// <param name="entryInformation">Информация элемента.</param>
        /// <returns>Значение атрибута.</returns>
        public abstract byte[] GetEntryAttributes( IEntryInformation entryInformation );

        /// <summary>
        /// Создаваёт поток для указанного элемента контейнера.
        /// </summary>
        /// <param name="entryInformation">Информация элемента.</param>
        /// <param name="accessMode">Режим доступа к потоку (на чтение или запись).</param>
        /// <returns>Созданный поток.</returns>
        public abstract Stream CreateDataEntryStream( IEntryInformation entryInformation, ContainerAccessMode accessMode );

        /// <summary>
        /// Инициализирует провайдер данных.
        /// </summary>
        /// <param name="path">Путь к контейнеру данных. Если это файл - то хранилище данных лежит в открываемом файле.</param>
        /// <param name="openMode">Режим открытия (создать новый или открыть существующий).</param>
        /// <param name="accessMode">Режим доступа к контейнеру (для чтения или для записи).</param>
        /// <param name="shareMode">Режим совместного доступа к контейнеру (полностью эксклюзивный, разрешен доступ для чтения, ...).</param>
        /// <param name="cryptKeyForPath">Ключ шифрования пакета в файле (не путать с ключами шифрования отдельных сущностей).</param>
        /// <param name="recreateIfFail">Если указвно вместе с <paramref name="openMode"/> = <see cref="ContainerOpenMode.Open"/>, то при невозможности открыть существующий контейнер - создает в его месте новый.</param>
        /// <returns>Синхронизированный провайдер.</returns>
        public abstract IDataProvider Init( string path, ContainerOpenMode openMode, ContainerAccessMode accessMode,
            ContainerShareMode shareMode, byte[] cryptKeyForPath, bool recreateIfFail );

        /// <summary>
        /// Создаёт оболочку вокруг указанного провайдера с санхронизированным доступом к подлежащему контейнеру данных.
        /// </summary>
        /// <param name="dataProvider">Теоритеч5ски оборачиваемый провайдер данных.</param>
        /// <returns>Синхронизированный провайдер.</returns>
        public static DataProviderSynchronized Synchronized( DataProvider dataProvider )
        {
            // The wrapper keeps a reference to the given provider and does not copy it, so all
            // calls go to that same instance under one lock object.
            return new DataProviderSynchronized( dataProvider );
        }

        /// <summary>
        /// Возвращает множество информаций о всех элементах контейнера данных.
        /// </summary>
        /// <param name="cancellationToken">Передает информацию о необходимости преждевременно завершить операцию.</param>
        /// <param name="progress">Позволяет получать информацию о ходе выполнения операции.</param>
        /// <returns>Множество информаций элементов контейнера данных.</returns>
        public virtual Task<IEntryInformation[]> GetEntryListAsync( CancellationToken cancellationToken, IProgress<IDataItemDescription<IEntryInformation>> progress )
        {
            // This only moves the synchronous call onto a pool thread. The token and progress are
            // not passed in, so cancelling has no effect and no progress is reported unless a
            // subclass overrides this.
            return Task.Run( () => GetEntryList() );
        }

        /// <summary>
        /// Добавляет в открытый контейнер данных документ из файла на жёстком диске.
        /// </summary>
        /// <param name="entryPath">Путь к файлу на жёстком диске.</param>
        /// <param name="cancellationToken">Передает информацию о необходимости преждевременно завершить операцию.</param>
        /// <param name="progress">Позволяет получать информацию о ходе выполнения операции.</param>
        /// <returns>Информация о сохраннённом файле.</returns>
        public virtual Task<IEntryInformation> AppendEntryAsync( string entryPath, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress )
        {
            // The default async form runs the synchronous AppendEntry on a pool thread, and any
            // exception it throws comes back as a faulted task.
            return Task.Run( () => AppendEntry( entryPath ) );
        }

        /// <summary>
        /// Удаляет из контейнера данных указанный элемент.
        /// </summary>
        /// <param name="entryInformation">Информация удаляемого элемента.</param>
        /// <param name="cancellationToken">Передает информацию о необходимости преждевременно завершить операцию.</param>
        /// <param name="progress">Позволяет получать информацию о ходе выполнения операции.</param>
        public virtual Task DeleteEntryAsync( IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress )
        {
            // The deletion runs on a pool thread. The caller must keep the entry information
            // unchanged until the task ends, because the lambda holds that reference.
            return Task.Run( () => DeleteEntry( entryInformation ) );
        }

        /// <summary>
        /// Установить указанный атрибут пакета.
        /// </summary>
        /// <param name="bundleAttribute">Атрибут пакета.</param>
        /// <param name="attribute">Новое значение атрибута</param>
        /// <param name="cancellationToken">Передает информацию о необходимости преждевременно завершить операцию.</param>
        /// <param name="progress">Позволяет получать информацию о ходе выполнения операции.</param>
        public virtual Task SetBundleAttrubuteAsync( ContainerAttribute bundleAttribute, byte[] attribute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress )
        {
            // The attribute array is captured by reference, so changing it before the task runs
            // changes what gets written.
            return Task.Run( () => SetBundleAttrubute( bundleAttribute, attribute ) );
        }

        /// <summary>
        /// Возвращает указанный атрибут пакета.
        /// </summary>
        /// <param name="bundleAttribute">Атрибут пакета.</param>
        /// <param name="cancellationToken">Передает информацию о необходимости преждевременно завершить операцию.</param>
        /// <param name="progress">Позволяет получать информацию о ходе выполнения операции.</param>
        /// <returns>Значение атрибута.</returns>
        public virtual Task<byte[]> GetBundleAttributeAsync( ContainerAttribute bundleAttribute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress )
        {
            // Reading the attribute goes through the same thread-pool path as writing, so the
            // caller gets the value only after awaiting the task.
            return Task.Run( () => GetBundleAttribute( bundleAttribute ) );
        }

        /// <summary>
        /// Установить значение атрибута сущности.
        /// </summary>
        /// <param name="entryInformation">Информация элемента.</param>
        /// <param name="attrubute">Новое значение атрибута.</param>
        /// <param name="cancellationToken">Передает информацию о необходимости преждевременно завершить операцию.</param>
        /// <param name="progress">Позволяет получать информацию о ходе выполнения операции.</param>
        public virtual Task SetEntryAttributesAsync( IEntryInformation entryInformation, byte[] attrubute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress )
        {
            // The entry attributes array is captured by reference. The caller should not reuse the
            // buffer until the task has finished.
            return Task.Run( () => SetEntryAttributes( entryInformation, attrubute ) );
        }

        /// <summary>
        /// Возвращает значение атрибута сущности.
        /// </summary>
        /// <param name="entryInformation">Информация элемента.</param>
        /// <param name="cancellationToken">Передает информацию о необходимости преждевременно завершить операцию.</param>
        /// <param name="progress">Позволяет получать информацию о ходе выполнения операции.</param>
        /// <returns>Значение атрибута.</returns>
        public virtual Task<byte[]> GetEntryAttributesAsync( IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress )
        {
            // Reading an entry attribute runs on a pool thread; the token and progress are ignored
            // here.
            return Task.Run( () => GetEntryAttributes( entryInformation ) );
        }

        /// <summary>
        /// Закрывает открытый провайдер данных.
        /// </summary>
        public virtual void Close()
        {
            // Close and Dispose share one path. Subclasses release resources by overriding
            // Dispose(bool), not Close.
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Закрывает открытый провайдер данных.
        /// </summary>
        public void Dispose()
        {
            // Dispose forwards to Close so that a subclass overriding Close also changes what a
            // using block does.
            Close();
        }

        /// <summary>
        /// Закрывает открытый провайдер данных.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
        }
    }


    /// <summary>
    /// Описывает прогресс операции.
    /// </summary>
    [ContractClass( typeof( ContractClassForITransferProgressDescription ) )]
    public interface ITransferProgressDescription: IOperationProgressDescription
    {
    }


    /// <summary>
    /// This class only carries contracts for the inherited CurrentValue and Total members; the
    /// static checker reads it, and it is never created.
    /// </summary>
    [ContractClassFor( typeof( ITransferProgressDescription ) )]
    internal abstract class ContractClassForITransferProgressDescription: ITransferProgressDescription
    {
        public long CurrentValue
        {
            get
            {
                // Byte counts reported through progress are never negative, and that includes zero
                // before any transfer.
                Contract.Ensures( Contract.Result<long>() >= 0, "Количество перемещенны байт неименем быть отрицательным." );
                return 0;
            }
        }

        public long Total
        {
            get
            {
                Contract.Ensures( Contract.Result<long>() >= 0, "Полное количество байт неименем быть отрицательным." );
                return 0;
            }
        }

        /// <summary>
        /// The contract invariants state that both counters stay non-negative for the whole
        /// lifetime of any implementation.
        /// </summary>
        private void InvariantCaller()
        {
            Contract.Invariant( CurrentValue >= 0, "Количество перемещенны байт неименем быть отрицательным." );
            Contract.Invariant( Total >= 0, "Полное количество байт неименем быть отрицательным." );
        }
    }
}
