namespace Mivovan.DataProvider.Misc
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    #endregion

    /// <summary>
    /// Позволяет работать с зашифрованными файлами. Алгоритм шифрования: AES. Для использования шифрования
    /// необходимо передать ключ шифрования в конструктор объекта.
    /// </summary>
    internal class CryptographyManager : IDisposable
    {
        #region Constructors

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CryptographyManager"/>.
        /// </summary>
        /// <param name="key">Ключ шифрования.</param>
        /// <param name="encoding">Кодировка файла. По умолчанию, если не задана, используется стандатная
        /// кодировка системы.</param>
        /// <exception cref="ArgumentNullException"><paramref name="key"/> имеет значение null.</exception>
        public CryptographyManager(byte[] key, Mode mode, Encoding encoding)
        {
            if (mode == Mode.Ecb && key == null)
            {
                throw new ArgumentNullException("key");
            }

            this._encoding = encoding ?? Encoding.Default;
            if (mode == Mode.Ecb)
            {
                this._aes = new AesManaged
                    {
                        Mode = CipherMode.ECB,
                        Padding = PaddingMode.Zeros
                    };
                this._decryptor = this._aes.CreateDecryptor(key, this._aes.IV);
                this._encryptor = this._aes.CreateEncryptor(key, this._aes.IV);
            }
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Выполняет определяемые приложением задачи, связанные с удалением, высвобождением или сбросом
        /// неуправляемых ресурсов.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public void Dispose()
        {
            this.Close();
        }

        #endregion

        /// <summary>
        /// Получает содержимое файла как строку.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <returns>Возвращает содержимое файла в виде строки.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="data"/> имеет значение null.</exception>
        public string GetString(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (this._decryptor == null)
            {
                return this._encoding.GetString(data);
            }

            using (var inputStream = new MemoryStream(data))
            using (var cryptStream = new CryptoStream(inputStream, this._decryptor, CryptoStreamMode.Read))
            using (var textReader = new StreamReader(cryptStream, this._encoding))
            {
                return textReader.ReadToEnd().TrimEnd('\0');
            }
        }

        /// <summary>
        /// Считывает данные из string.
        /// </summary>
        /// <param name="text">Текст.</param>
        /// <returns>Возвращает набор байт.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> имеет значение null.</exception>
        public byte[] GetBytes(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            if (this._encryptor == null)
            {
                return this._encoding.GetBytes(text);
            }

            using (var outputStream = new MemoryStream())
            using (var cryptStream = new CryptoStream(outputStream, this._encryptor, CryptoStreamMode.Write))
            using (var textWriter = new StreamWriter(cryptStream, this._encoding))
            {
                textWriter.Write(text);
                textWriter.Flush();
                cryptStream.FlushFinalBlock();
                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// Выполняет определяемые приложением задачи, связанные с удалением, высвобождением или сбросом
        /// неуправляемых ресурсов.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public void Close()
        {
            try
            {
                if (this._encryptor != null)
                {
                    this._encryptor.Dispose();
                }

                if (this._decryptor != null)
                {
                    this._decryptor.Dispose();
                }
            }
            finally
            {
                if (this._aes != null)
                {
                    this._aes.Dispose();
                }
            }

            GC.SuppressFinalize(this);
        }

        #region Constants and Fields

        /// <summary>
        /// Алгоритм.
        /// </summary>
        private readonly Aes _aes;

        /// <summary>
        /// Дешифратор данных.
        /// </summary>
        private readonly ICryptoTransform _decryptor;

        /// <summary>
        /// Кодировка файла.
        /// </summary>
        private readonly Encoding _encoding;

        /// <summary>
        /// Шифратор данных.
        /// </summary>
        private readonly ICryptoTransform _encryptor;

        #endregion

        #region Nested type: Mode

        public enum Mode
        {
            None,
            Ecb
        }

        #endregion
    }
}
