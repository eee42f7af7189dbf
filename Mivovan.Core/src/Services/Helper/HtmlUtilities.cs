/*
 * Pulls the inner text of the first element with a given tag out of markup, using plain string
 * searches.
 */
namespace Mivovan.Core.Services.Helper
{
	public class HtmlUtilities
	{
		public static string ExtractStringBetweenTags(string s, string tag)
		{
			try
			{
				// find the text value of the appriopriate node
				var startTag = "<" + tag;

				int startTagIndex = s.IndexOf(startTag) + startTag.Length;
				int endTagIndex = s.IndexOf("</" + tag + ">", startTagIndex);
				var innerContent = s.Substring(startTagIndex, endTagIndex - startTagIndex);

				// Skips past the first '>', so any attributes on the opening tag are dropped.
				int contentBegin = innerContent.IndexOf(">") + 1;
				var content = innerContent.Substring(contentBegin);

				return content;
			}
			catch
			{
				// Any exception, such as a negative length when the closing tag is missing, yields
				// an empty string.
				return "";
			}
		}
	}
}
