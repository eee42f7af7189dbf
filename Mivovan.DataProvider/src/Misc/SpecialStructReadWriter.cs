namespace Mivovan.DataProvider.Misc
{
    #region Using Directives

    using System;
    using System.IO;

    using Mivovan.DataProvider.IO;

    #endregion

    /// <summary>
    /// Every method here moves the stream position. After a read or write the position sits just
    /// past the structure, and callers use it as the start of the next block.
    /// </summary>
    internal static class SpecialStructReadWriter
    {
        /// <summary>
        /// Читает структуру специального формата из потока, начинающуюся с выбранной позиции.
        /// </summary>
        /// <typeparam name="T">Тип структуры.</typeparam>
        /// <param name="stream">Поток, содержащий специальную структуру для чтения.</param>
        /// <param name="offset">Смещение относительно начала потока.</param>
        /// <param name="size">Размер структуры, должен быть строго положительным.</param>
        /// <param name="object">Прочитанная структура специального формата.</param>
        /// <returns>Возвращает <see langword="true"/>, если структура была успешно прочитана,
        /// иначе <see langword="false"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> имеет значение null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="size"/> должен быть строго положительным.</exception>
        public static bool TryReadSeek<T>(Stream stream, long offset, int size, out T @object)
            where T : ISpecialStructure
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // size becomes the length of the read buffer, so zero or negative values are rejected.
            if (size <= 0)
            {
                throw new ArgumentOutOfRangeException("size");
            }

            byte[] data;
            // A false result leaves @object at its default value, and no partial data is
            // converted.
            if (!TryReadFrom(stream, size, out data, offset))
            {
                @object = default(T);
                return false;
            }

            @object = SpecialStructureConverter.FromBytes<T>(data);
            return true;
        }

        /// <summary>
        /// Записывает специальную структуру в поток данных начиная с указанной позиции.
        /// </summary>
        /// <param name="stream">Поток для записи структуры.</param>
        /// <param name="offset">Смещение относительно начала потока.</param>
        /// <param name="struct">Записываемая специальная структура.</param>
        /// <returns>Возвращает указанное смещение.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> имеет значение null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> должен быть положительным или равен 0.</exception>
        public static long WriteSeek(Stream stream, long offset, ISpecialStructure @struct)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // Unlike TryReadFrom, a negative offset is not taken to mean the current position; it
            // is rejected.
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            stream.Position = offset;
            Write(stream, @struct);
            // Returns the starting offset, not the byte count. Write returns the count.
            return offset;
        }

        /// <summary>
        /// Записывает специальную структуру в поток данных, начиная с текущей позиции.
        /// </summary>
        /// <param name="stream">Поток для записи структуры.</param>
        /// <param name="struct">Записываемая специальная структура.</param>
        /// <returns>Возвращает количество записанных байт.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> имеет значение null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="struct"/> имеет значение null.</exception>
        public static long Write(Stream stream, ISpecialStructure @struct)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (@struct == null)
            {
                throw new ArgumentNullException("struct");
            }

            byte[] buffer = @struct.ToBytes();
            stream.Write(buffer, 0, buffer.Length);
            return buffer.Length;
        }

        /// <summary>
        /// Читает некоторое количество данных из потока относительно указанного смещения от начала файла.
        /// </summary>
        /// <param name="stream">Откуда читаем данные.</param>
        /// <param name="size">Размер буфера.</param>
        /// <param name="data">Прочитанные данные.</param>
        /// <param name="offset">Смещение относительно начала файла, отрицательное значение означает чтение с текущей позиции.</param>
        /// <returns>Возвращает <see langword="true"/>, если данные считаны успешно, иначе <see langword="false"/>.</returns>
        private static bool TryReadFrom(Stream stream, int size, out byte[] data, long offset)
        {
            data = null;
            var buffer = new byte[size];
            // A negative offset skips the seek and reads from the current position. Seek must
            // report exactly the requested offset, otherwise nothing is read.
            if (offset >= 0
                && stream.Seek(offset, SeekOrigin.Begin) != offset)
            {
                return false;
            }

            // A single Read call has to deliver all size bytes. A short read, including end of
            // stream, gives false and leaves data null.
            if (stream.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                return false;
            }

            data = buffer;
            return true;
        }
    }
}
