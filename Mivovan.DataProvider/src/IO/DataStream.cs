namespace Mivovan.DataProvider.IO
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using Mivovan.Core.Services.Container;
    using Mivovan.Core.Services.Container.Constants;
    using Mivovan.Core.Services.Container.Interfaces;
    using Mivovan.DataProvider.AdHoc;
    using Mivovan.DataProvider.Misc;

    #endregion

    /// <summary>
    /// Предоставляет возможность чтения, записи потоком на низком уровне обеспечивает выполнение
    /// команд создания, удаления, обновления, получения описаний потоков данных. Класс является абстрактным.
    /// Экземпляр класса создается при помощи статического метода <see cref="Open"/>.
    /// Дочерние, конкретные классы потоков должны быть зарегистрированы в <see cref="Open"/>.
    /// </summary>
    internal abstract class DataStream : IDisposable
    {
        /// <summary>
        /// Used only when Open is called with reset. It must be a key of DataStreamFactoryTypes,
        /// otherwise Open throws InvalidOperationException.
        /// </summary>
        public static readonly int DefaultDataStreamVersion = DataStreamV1.Version;

        /// <summary>
        /// Written as ASCII into the six-byte signature field of BundleDescription, so it must stay
        /// exactly six ASCII characters. A stream whose header holds anything else is rejected by
        /// LoadBundle with NotSupportedException.
        /// </summary>
        public const string BundleSignature = "AZBUKA";
        
        #region Constants and Fields

        // версия потока данных => тип фабрики потоков данных.
        private static readonly IReadOnlyDictionary<int, Type> DataStreamFactoryTypes = new Dictionary<int, Type>
            {
                { DataStreamV1.Version, typeof(DataStreamV1.DataStreamV1Factory) }
            };

        #endregion

        /// <summary>
        /// Written into the header of a new bundle and looked up in DataStreamFactoryTypes when the
        /// bundle is reopened, so it must equal the version key its factory is registered under.
        /// </summary>
        public abstract int StreamVersion { get; }

        #region Public Methods

        #region DataStream members

        /// <summary>
        /// Читает атрибут из бандла (<see cref="ContainerAttribute"/>).
        /// </summary>
        /// <param name="bundleAttribute">Атрибут бандла, один из <see cref="ContainerAttribute"/>.</param>
        /// <returns>Атрибут бандла; если такового не существует, метод возвращает null.</returns>
        public abstract byte[] GetBundleAttribute(ContainerAttribute bundleAttribute);

        /// <summary>
        /// Получает атрибут входа.
        /// </summary>
        /// <param name="entryInformation">Описание входа.</param>
        /// <returns>Атрибут входа, если вход существует, иначе null.</returns>
        public abstract byte[] GetEntryAttribute(IEntryInformation entryInformation);

        /// <summary>
        /// Создает экземляр <see cref="Stream"/> для входа в бандл. Для дальнейшего использования созданный поток необходимо закрыть.
        /// </summary>
        /// <param name="entryInformation">Описание входа.</param>
        /// <param name="accessMode">Режим доступа к входу.</param>
        /// <returns>Поток с возможностью чтения/записи.</returns>
        /// <exception cref="ContainerException">Попытка получить доступ к удаленной записи, на запись в режиме readonly, открытие записи которая уже открыта.</exception>
        public abstract Stream CreateDataEntryStream(IEntryInformation entryInformation, ContainerAccessMode accessMode);

        /// <summary>
        /// Получает список входов в бандл.
        /// </summary>
        /// <returns>Список входов.</returns>
        public abstract IEntryInformation[] GetEntryList();

        /// <summary>
        /// Добавляет вход в бандл.
        /// </summary>
        /// <param name="entryPath">Путь к входу.</param>
        /// <exception cref="ContainerException">Бандл был открыт в режиме readonly. Не указан путь ко входу. Вход такого имени уже существует, а так же имя содержит недопустимые символы.</exception>
        /// <returns>Информация о созданном входе.</returns>
        public abstract IEntryInformation AppendEntry(string entryPath);

        /// <summary>
        /// Устанавливает атрибут бандла.
        /// </summary>
        /// <param name="bundleAttribute">Атрибут бандла.</param>
        /// <param name="attribute">Новое значение.</param>
        public abstract void SetBundleAttrubute(ContainerAttribute bundleAttribute, byte[] attribute);

        /// <summary>
        /// Устанавливает атрибут входа.
        /// </summary>
        /// <param name="entryInformation">Описание входа.</param>
        /// <param name="attrubute">Новое значение атрибута.</param>
        public abstract void SetEntryAttribute(IEntryInformation entryInformation, byte[] attrubute);

        /// <summary>
        /// Удаляет входа из бандла.
        /// </summary>
        /// <param name="entryInformation">Описание входа.</param>
        /// <exception cref="ContainerException">Бандл был открыт в режиме readonly. Вход такого имени уже существует, а так же имя содержит недопустимые символы.</exception>
        public abstract void DeleteEntry(IEntryInformation entryInformation);

        /// <summary>
        /// Загружает данные бандла из потока с указанной позиции.
        /// </summary>
        /// <param name="position">Позиция в потоке.</param>
        protected internal abstract void LoadBundle(long position);

        /// <summary>
        /// Создает новый бандл из потока с указанной позиции. Данный метод используется только после вызова <see cref="CreateBundle"/>.
        /// </summary>
        /// <param name="position">Позиция в потоке.</param>
        protected internal abstract void InitializeNewBundle(long position);
        #endregion

        #endregion

        #region Methods

        #region Static methods

        /// <summary>
        /// Создает конкретный экземпляр <see cref="DataStream"/> на основе версии для открытого потока данных.
        /// </summary>
        /// <param name="stream">Поток данных.</param>
        /// <param name="reset">Сбросить данные в потоке.</param>
        /// <param name="cryptKeyForPath">Ключ шифрования путей или <see langword="null"/>, если шифрование не задействовано.</param>
        /// <returns>Возвращает конкретный потоков.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> имеет значение null.</exception>
        /// <exception cref="InvalidOperationException">Дефолтная версия потока не установлена.</exception>
        /// <exception cref="NotSupportedException">Версия данных не поддерживаетяс.</exception>
        /// <exception cref="InvalidDataException">Блок информации о бэндл-файлеимеет неверный формат.</exception>
        public static DataStream Open(Stream stream, bool reset, byte[] cryptKeyForPath)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            DataStream dataStream;
            // With reset the previous content of the stream is discarded. Without it, the header
            // at offset 0 decides which factory is used.
            if (reset)
            {
                if (!DataStreamFactoryTypes.ContainsKey(DefaultDataStreamVersion)) 
                {
                    throw new InvalidOperationException("Дефолтная версия потока не установлена.");
                }

                // The registered type must derive from DataStreamFactory and have a parameterless
                // constructor for CreateInstance and this cast to succeed. Create runs before the
                // header is written, so it cannot rely on what the stream holds yet.
                dataStream = ((DataStreamFactory)Activator.CreateInstance(DataStreamFactoryTypes[DefaultDataStreamVersion])).Create(stream, cryptKeyForPath);
                // The header takes its version from the created instance, so the bundle is
                // reopened through the same factory.
                CreateBundle(stream, dataStream.StreamVersion);
                // After the header is written, Position is just past it, at
                // BundleDescription.SizeOf, where the version-specific data begins.
                dataStream.InitializeNewBundle(stream.Position);
            }
            else
            {
                int version;
                // Reads the header from offset 0 whatever the current position. A stream shorter
                // than the header gives InvalidDataException; a wrong signature gives
                // NotSupportedException.
                LoadBundle(stream, out version);
                if (!DataStreamFactoryTypes.ContainsKey(version))
                {
                    throw new NotSupportedException(string.Format("Версия данных {0} не поддерживается.", version));
                }

                dataStream = ((DataStreamFactory)Activator.CreateInstance(DataStreamFactoryTypes[version])).Create(stream, cryptKeyForPath);
                // Position was left just past the header by the read above, so this relies on
                // Create not moving the stream.
                dataStream.LoadBundle(stream.Position);
            }

            return dataStream;
        }

        /// <summary>
        /// Создает в потоке структуру бандла.
        /// </summary>
        /// <param name="stream">Поток для создания бандла.</param>
        /// <param name="version">Формат потока, например <see cref="DataStreamV1"/>.</param>
        private static void CreateBundle(Stream stream, int version)
        {
            // The stream must be seekable and writable. Truncating to zero removes everything
            // stored before, then the header is written at offset 0.
            stream.Position = 0;

            stream.SetLength(0);
            var bundle = new BundleDescription(BundleSignature, version);
            WriteBundleDescription(stream, 0, bundle);
        }

        /// <summary>
        /// Выполняет чтение бандла из потока. Если отсутствует сигнатура в потоке вызывает исключение <see cref="NotSupportedException"/>.
        /// </summary>
        /// <param name="stream">Источник данных.</param>
        /// <param name="version">Формат потока, например <see cref="DataStreamV1"/>.</param>
        /// <exception cref="NotSupportedException">Файл данных не поддерживается.</exception>
        /// <exception cref="InvalidDataException">Блок информации о бэндл-файлеимеет неверный формат.</exception>
        private static void LoadBundle(Stream stream, out int version)
        {
            BundleDescription bundle = ReadBundleDescription(stream, 0);
            // The null check covers a descriptor with no signature array. The comparison is
            // ordinal, so case and every byte must match; non-ASCII bytes decode as '?' and never
            // match.
            if (bundle.BundleSignatureText == null || string.Compare(bundle.BundleSignatureText, BundleSignature, StringComparison.Ordinal) != 0)
            {
                throw new NotSupportedException("Файл данных не поддерживается.");
            }

            version = bundle.Version;
        }

        /// <summary>
        /// Записать в поток блок с информацией о бэндл-файле с указанной позиции.
        /// </summary>
        /// <param name="stream">Поток бандла для записи.</param>
        /// <param name="offset">Позиция в потоке.</param>
        /// <param name="struct">Информация о бэндл-файле.</param>
        private static void WriteBundleDescription(Stream stream, long offset, BundleDescription @struct)
        {
            SpecialStructReadWriter.WriteSeek(stream, offset, @struct);
        }

        /// <summary>
        /// Читать из потока блок с информацией о бэндл-файле с указанной позиции.
        /// </summary>
        /// <param name="stream">Поток бандла для чтения.</param>
        /// <param name="offset">Позиция в потоке.</param>
        /// <returns>Дескриптор бандл-файла.</returns>
        /// <exception cref="InvalidDataException">Блок информации о бэндл-файлеимеет неверный формат.</exception>
        private static BundleDescription ReadBundleDescription(Stream stream, long offset)
        {
            BundleDescription descriptor;
            // Returns false when the seek does not land on the offset or fewer than SizeOf bytes
            // come back, for example from an empty or truncated stream. The offset is shown as 16
            // hex digits.
            if (!SpecialStructReadWriter.TryReadSeek(stream, offset, BundleDescription.SizeOf, out descriptor))
            {
                throw new InvalidDataException(
                    string.Format("Блок информации по адресу 0x{0:X16} о бэндл-файле не может быть прочитан, поскольку, данные имеют неверный формат.", offset));
            }

            return descriptor;
        }
        #endregion

        #region dispose pattern

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Dispose and Close do the same thing. Derived classes release their resources by
        /// overriding Dispose(bool).
        /// </summary>
        public void Close()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region DataStream members

        /// <summary>
        /// These base implementations ignore the cancellation token and progress and only run the
        /// synchronous member on the thread pool. Derived classes override them to honour either.
        /// </summary>
        public virtual Task<byte[]> GetBundleAttributeAsync(ContainerAttribute bundleAttribute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            return Task.Run(() => this.GetBundleAttribute(bundleAttribute));
        }

        public virtual Task<byte[]> GetEntryAttributeAsync(IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            return Task.Run(() => this.GetEntryAttribute(entryInformation));
        }

        public virtual Task<IEntryInformation[]> GetEntryListAsync(CancellationToken cancellationToken, IProgress<IDataItemDescription<IEntryInformation>> progress)
        {
            return Task.Run(() => this.GetEntryList());
        }
        
        public virtual Task<IEntryInformation> AppendEntryAsync(string entryPath, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress)
        {
            return Task.Run(() => this.AppendEntry(entryPath));
        }

        public virtual Task SetBundleAttrubuteAsync(ContainerAttribute bundleAttribute, byte[] attribute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            return Task.Run(() => this.SetBundleAttrubute(bundleAttribute, attribute));
        }

        public virtual Task SetEntryAttributeAsync(IEntryInformation entryInformation, byte[] attrubute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
        {
            return Task.Run(() => this.SetEntryAttribute(entryInformation, attrubute));
        }

        public virtual Task DeleteEntryAsync(IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress)
        {
            return Task.Run(() => this.DeleteEntry(entryInformation));
        }

        /// <summary>
        /// Выполняет определяемые приложением задачи, связанные с удалением, высвобождением или сбросом неуправляемых ресурсов.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion

        #endregion

        #region Nested type: BundleDescription

        /// <summary>
        /// Определяет блок информации о бэндл-файле.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct BundleDescription : ISpecialStructure
        {
            /// <summary>
            /// With Pack = 1 the layout is the 6 signature bytes followed by the 4-byte version.
            /// SizeOf is therefore 10 and the version starts at byte 6.
            /// </summary>
            public static readonly int SizeOf;

            /// <summary>
            /// Сигнатура бэндл-файла.
            /// </summary>
            /// <remarks>Установка значения:<see cref="BundleSignature"/>.</remarks>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            private readonly byte[] _bundleSignature;

            /// <summary>
            /// Версия структуры данных.
            /// </summary>
            private readonly int _version;

            static BundleDescription()
            {
                SizeOf = Marshal.SizeOf(typeof(BundleDescription));
            }

            public BundleDescription(string bundleSignature, int version)
            {
                if (bundleSignature == null)
                {
                    throw new ArgumentNullException("bundleSignature");
                }

                // The signature field is marshalled as exactly 6 bytes, so the argument is
                // expected to be six ASCII characters, as BundleSignature is. Characters outside
                // ASCII become '?'.
                this._bundleSignature = Encoding.ASCII.GetBytes(bundleSignature);
                this._version = version;
            }

            public int Version
            {
                get
                {
                    return this._version;
                }
            }

            /// <summary>
            /// Возвращает сигнатуру из бинарных данных.
            /// </summary>
            public string BundleSignatureText
            {
                get
                {
                    // Null when no signature array is set, as in a default value, which LoadBundle
                    // treats as an unsupported file.
                    return this._bundleSignature != null ? Encoding.ASCII.GetString(this._bundleSignature) : null;
                }
            }

            public byte[] ToBytes()
            {
                return SpecialStructureConverter.ToBytes(this);
            }
        }
        #endregion

        internal delegate void ReadObjectCallback<in TObjectType>(TObjectType obj, int number, int count);

        internal delegate void ReadWriteByteCallback(long bytesTransferred, long expectedBytes);
    }

    /// <summary>
    /// Фабрика для создания потоков данных, которые поддерживают <see cref="ISpecialStructure"/> (например <see cref="DataStreamV1"/>)
    /// принадлежат одному формату, от которого наследуется фабрика.
    /// </summary>
    internal abstract class DataStreamFactory
    {
        /// <summary>
        /// Open calls this on reset before the header is written, and otherwise after the header is
        /// read. The stream position at that moment is where Open later loads or initializes the
        /// bundle.
        /// </summary>
        public abstract DataStream Create(Stream stream, byte[] cryptKeyForPathes);
    }
}
