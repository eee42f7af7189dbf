/*
 * Forwards string payloads to replaceable callbacks, one callback per method.
 */
using System;

namespace Mivovan.Forms.Core.Views.Helpers
{
	public class JsErrorHelper
	{
		/// <summary>
		/// Each callback starts as a no-op, so calls made before assignment do nothing.
		/// </summary>
		public Action<string> Error = obj => {};
		public Action<string> Bookmarks = obj => { };
		public Action<string> Notes = obj => { };

		public virtual void error(string payload)
		{
			Error?.Invoke(payload);
		}

		public void getBookmarks(string bookmarks)
		{
			Bookmarks?.Invoke(bookmarks);
		}

		public void getNotes(string notes)
		{
			Notes?.Invoke(notes);
		}
	}
}
