namespace Mivovan.DataProvider.Misc
{
    #region Using Directives

    using System;
    using System.IO;

    using Mivovan.DataProvider.Properties;

    #endregion

    /// <summary>
    /// Класс, содержащий функции расширения для типа <see cref="Stream"/>.
    /// </summary>
    internal static class StreamExtensions
    {
        /// <summary>
        /// Вызывает методы считывания и записи, пока не достигнет конца потроку данных,
        /// или пока не будет передано <paramref name="count"/> байт.
        /// </summary>
        /// <param name="source">Поток данных, откуда будут считываться байты.</param>
        /// <param name="destination">Поток данных, куда будут записываться байты.</param>
        /// <param name="count">Количество считываемых байт.</param>
        /// <param name="copyStreamCallback">Метод обратного вызова.</param>
        /// <returns>Возвращает число реально переданных байт.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="source"/> имеет значение null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="destination"/> имеет значение null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> должен быть не отрицательным.</exception>
        /// <remarks>Данный метод не закрывает и не освобождает потоки.</remarks>
        public static long CopyStreamTo(this Stream source, Stream destination, long count, CopyStreamCallback copyStreamCallback = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }

            // A count of 0 copies nothing and returns 0 without reading or writing.
            long totalBytesToCopy = count;
            long totalBytesTransferred = 0;
            // Each Read asks for at most min(4096, bytes left), so nothing beyond count is taken
            // from source. For a count of 10000 the reads request 4096, 4096 and 1808 bytes.
            var buffer = new byte[4 * 1024];
            int bytesRead;
            try
            {
                // A Read returning 0 ends the loop early, so the result can be smaller than count
                // when source runs out first.
                while (totalBytesToCopy > 0 &&
                    (bytesRead = source.Read(buffer, 0, checked((int)Math.Min(buffer.Length, totalBytesToCopy)))) > 0)
                {
                    destination.Write(buffer, 0, bytesRead);
                    
                    totalBytesToCopy -= bytesRead;
                    totalBytesTransferred += bytesRead;
                    if (copyStreamCallback != null)
                    {
                        // After each written chunk the callback gets the running total and the
                        // requested count, not the length of source.
                        copyStreamCallback(totalBytesTransferred, count);
                    }
                }
            }
            catch (ArgumentNullException)
            {
            }

            return totalBytesTransferred;
        }

        /// <summary>
        /// Вызывает методы считывания и записи, пока результат операции счтения не достигнет нуля,
        /// или пока не будет передано <paramref name="count"/> байт.
        /// </summary>
        /// <param name="source">Поток данных, откуда будут считываться байты.</param>
        /// <param name="buffer">Буфер, куда будут записываться данные.</param>
        /// <param name="offset">Смещение в <paramref name="buffer"/>.</param>
        /// <param name="count">Количество считываемых байт.</param>
        /// <param name="bufferSize">Размер буфера, используемого для копирования.</param>
        /// <param name="copyStreamCallback">Метод обратного вызова.</param>
        /// <returns>Возвращает число реально переданных байт.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="source"/> имеет значение null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> имеет значение null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> должен быть не отрицательным.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> должен быть не отрицательным.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="bufferSize"/> должен быть строго положительным.</exception>
        /// <exception cref="ArgumentException"><paramref name="buffer"/> не может содержать <paramref name="count"/> байт.</exception>
        /// <remarks>Данный метод не закрывает и не освобождает потоки.</remarks>
        public static long CopyStreamTo(
            this Stream source, byte[] buffer, long offset, long count, int bufferSize = 4 * 1024, CopyStreamCallback copyStreamCallback = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }

            if (bufferSize <= 0)
            {
                throw new ArgumentOutOfRangeException("bufferSize");
            }

            // offset plus count must fit in the array. With a 100-byte buffer, offset 90 and count
            // 20 need 110 bytes and are rejected.
            if (buffer.Length < offset + count)
            {
                throw new ArgumentException(Properties.Resources.Buffer_InvalidBufferLength);
            }

            // A count of 0 returns 0 without reading.
            long totalBytesToCopy = count;
            long totalBytesTransferred = 0;
            int bytesRead;
            while (totalBytesToCopy > 0 &&
                (bytesRead = checked(source.Read(buffer, (int)(offset + totalBytesTransferred), (int)Math.Min(bufferSize, totalBytesToCopy)))) > 0)
            {
                totalBytesToCopy -= bytesRead;
                totalBytesTransferred += bytesRead;
                if (copyStreamCallback != null)
                {
                    copyStreamCallback(totalBytesTransferred, count);
                }
            }

            return (int)totalBytesTransferred;
        }

        #region Constants and Fields

        /// <summary>
        /// Определяет вид метода обратного вызова для CopyStream.
        /// </summary>
        /// <param name="bytesTransferred">Количество перемещенных байт.</param>
        /// <param name="expectedBytes">Ожидаемое количество байт.</param>
        public delegate void CopyStreamCallback(long bytesTransferred, long expectedBytes);

        #endregion
    }
}
