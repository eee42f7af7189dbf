using System.Diagnostics.Contracts;

namespace Mivovan.DataProvider.IO
{
    /// <summary>
    /// Определяет структуру, которая может сохранить себя в небольшой само-описывающийся блок двоичных данных.
    /// </summary>
    [ContractClass(typeof(ContractClassForISpecialStructure))]
    public interface ISpecialStructure
    {
        /// <summary>
        /// Сохраняет контент структуры в блок бинарных данных.
        /// </summary>
        /// <returns>Блок бинарных данных.</returns>
        byte[] ToBytes();
    }


    [ContractClassFor(typeof(ISpecialStructure))]
    // ReSharper disable once InconsistentNaming
    internal abstract class ContractClassForISpecialStructure: ISpecialStructure
    {
        public byte[] ToBytes()
        {
            // Every implementation must return a non-null array; an empty block is allowed, but
            // null breaks the contract.
            Contract.Ensures(Contract.Result<byte[]>() != null);
            // Contract classes are never run, so this return value only satisfies the compiler.
            return null;
        }
    }
}
