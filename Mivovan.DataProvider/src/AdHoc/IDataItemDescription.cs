namespace Mivovan.DataProvider.AdHoc
{
	/// <summary>
	/// The Interface that should be implemeted by all types of the <seealso cref="DataItemDescription{T}"/>.
	/// </summary>
	public interface IDataItemDescription<out T> : ITransferProgressDescription
	{
		/// <summary>
		/// The object with the corresponding status.
		/// </summary>
		T Item { get; }
	}

	/// <summary>
	/// The Interface that should be implemeted by all types of the <seealso cref="TransferProgressDescription"/>.
	/// ITransferProgressDescription (DataProvider.cs) inherits these counters from here.
	/// </summary>
	public interface IOperationProgressDescription
	{
		/// <summary>
		/// The current value of the transfered data.
		/// Should be >= zero and <= Total.
		/// </summary>
		long CurrentValue { get; }

		/// <summary>
		/// The max value of the process 
		/// Should be >= zero.
		/// </summary>
		long Total { get; }
	}
}
