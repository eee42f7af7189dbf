/*
 * Contract with a single method that flushes every cache an implementer keeps.
 */
namespace Mivovan.Forms.Core.Views.Controls
{
	public interface IFastCellCache
	{
		void FlushAllCaches();
	}
}
