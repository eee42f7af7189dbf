/*
 * An Image subtype whose private constructor blocks creation from outside.
 */
namespace Mivovan.Forms.Core
{
    using Xamarin.Forms;

    public class Loader : Image
    {
        #region Private Constructors

        private Loader()
        {
        }

        #endregion Private Constructors
    }
}
