namespace Mivovan.DataProvider.Misc
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    #endregion

    /// <summary>
    /// Класс для конвертирования бинарных данных в структуры специального формата и обратно.
    /// </summary>
    internal static class SpecialStructureConverter
    {
        /// <summary>
        /// Конвертирует объект специального формата в набор байт.
        /// </summary>
        /// <param name="data">Объект специального формата.</param>
        /// <param name="buffer">Буфер, в который будут перезаписаны данные.</param>
        /// <param name="offset">Смещение в буфере, с которого буду перезаписаны данные.</param>
        /// <returns>Возвращает количество записанных байт.</returns>
        /// <remarks>
        /// Если размер буфера <paramref name="buffer"/> будет недостаточным для записи данных, размер буфера увеличится,
        /// а данные будут добавлены в конец буфера начиная с <paramref name="offset"/> и до конца буфера. Если
        /// в этом случае <paramref name="offset"/> не равен нулю, то данные начинающиеся с <paramref name="offset"/>
        /// и до конца буфера не определены и остаются на усмотрение операционной системы.
        /// Если задать значение параметра <paramref name="buffer"/> равное null, то будет создан новый
        /// буфер и его размер будет равен размеру данных <paramref name="data"/> + смещение <paramref name="offset"/>.
        /// Извлеч созданный таким методом буфер можно при помощи <see cref="ToBytes"/>.
        /// </remarks>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="data"/> должен быть не отрицательным числом.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="data"/> имеет значение null.</exception>
        /// <exception cref="ArgumentException"><paramref name="buffer"/> накропускает размер <paramref name="data"/>.</exception>
        public static int GetBytes(object data, ref byte[] buffer, int offset)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            if (buffer != null && buffer.Length < offset + Marshal.SizeOf(data))
            {
                throw new ArgumentException("Invalid buffer length.");
            }

            int size = Marshal.SizeOf(data);
            if (buffer == null)
            {
                buffer = new byte[offset + size];
            }

            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(data, ptr, false);
                Marshal.Copy(ptr, buffer, offset, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            return size;
        }

        /// <summary>
        /// Создает набор байт на основе специальной структуры.
        /// </summary>
        /// <param name="data">Объект специального формата.</param>
        /// <returns>Возвращает набор байт на основе специального формата.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="data"/> имеет значение null.</exception>
        public static byte[] ToBytes(object data)
        {
            if (data == null)
            {
                return null;
            }

            byte[] buffer = null;
            GetBytes(data, ref buffer, 0);
            return buffer;
        }

        /// <summary>
        /// Создает структуру определенного типа на основе набора байт.
        /// </summary>
        /// <typeparam name="T">Тип структуры.</typeparam>
        /// <param name="data">Набор байт, формирующих структуру.</param>
        /// <returns>Возвращает новый экземпляр структуры.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="data"/> имеет значение null.</exception>
        public static T FromBytes<T>(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            int size = Marshal.SizeOf(typeof(T));
            if (data.Length < size)
            {
                var padded = new byte[size];
                Buffer.BlockCopy(data, 0, padded, 0, data.Length);
                data = padded;
            }

            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Создает массив структур определенного типа на основе набора байт.
        /// </summary>
        /// <typeparam name="T">Тип структуры.</typeparam>
        /// <param name="buffer">Набор байт, формирующих массив структур.</param>
        /// <param name="count">Количество байт в <paramref name="buffer"/>.</param>
        /// <param name="partLength">Длина одной части структуры в байтах.</param>
        /// <returns>Возвращает массив структур.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> имеет значение null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> должен быть не отрицательным.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="partLength"/> должен быть строго положительным.</exception>
        /// <exception cref="ArgumentException"><paramref name="buffer"/> должен быть больше или равен <paramref name="partLength"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="buffer"/> должен быть больше или равен <paramref name="count"/>.</exception>
        public static IEnumerable<T> FromBytes<T>(byte[] buffer, int count, int partLength)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (buffer.Length < partLength)
            {
                throw new ArgumentException("data length must be greate or equal then partLength.");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }

            if (buffer.Length < count)
            {
                throw new ArgumentException("data length must be greate or equal then length.");
            }

            if (partLength <= 0)
            {
                throw new ArgumentOutOfRangeException("partLength");
            }

            var partBuffer = new byte[partLength];
            int partOffset = 0;
            while (partOffset + partLength <= count)
            {
                Buffer.BlockCopy(buffer, partOffset, partBuffer, 0, partLength);
                yield return FromBytes<T>(partBuffer);
                partOffset += partLength;
            }
        }
    }
}
