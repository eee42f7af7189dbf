using System;

namespace Mivovan.Forms.Core.Views.Helpers
{
	public class JsHelper
	{
        #region Fields
		
		/// <summary>
		/// Starts at "0", so a first report of "0" is treated as no change and raises nothing.
		/// </summary>
		private string _currentPage = "0";

		#endregion

		public event EventHandler<string> CalnorexCurrentPageChanged;

		#region Functions

		public virtual void getCalnorexCurrentPage(string currentPage)
		{
            // Repeated reports of the same page are ignored, so subscribers see each change once.
            if (this._currentPage == currentPage)
            {
                return;
            }

            this._currentPage = currentPage;

			// Sender is null; when no subscriber is attached, the change is recorded
			// and nothing is raised.
			CalnorexCurrentPageChanged?.Invoke(null, currentPage);
		}
		#endregion
	}
}
