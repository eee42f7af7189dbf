/*
 * Parses script text made of numbered assignments into a Spine whose list maps paper page numbers
 * to document references. Comments are stripped first, then the text is split into statements on
 * ';'. A statement is kept only if its left side contains digits and its trimmed right side is
 * non-empty. ParseAsync runs the same parse on a task.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Mivovan.Core.Models;

namespace Mivovan.Core.Services.Helper
{
	public class SpinArrayHelper
	{
		public static async Task<Spine> ParseAsync (string jsString)
		{
			return await Task.Factory.StartNew(()=> {
				return Parse(jsString);
				});
		}

		public static Spine Parse(string jsString)
		{
			// Blank input returns a new Spine without setting its descriptor list.
			if (string.IsNullOrWhiteSpace(jsString))
				return new Spine();
			
			var array = new Spine();
			var pattern = @"[^\d]";

			var rows = RemoveComments(jsString).Split(';');


			array.PaperPageDescriptorList = new List<PaperPageDescriptor>();

			foreach (var row in rows)
			{
				var item = new PaperPageDescriptor();
				var rowItems = row.Split('=');

				if (rowItems == null || rowItems.Length < 2)
					continue;

				// Only the digits of the left side are kept, so "pages[12] " becomes 12.
				var key = Regex.Replace(rowItems[0], pattern, "");
				if (string.IsNullOrEmpty(key))
					continue;

				int index = -1;
				if (!int.TryParse(key, out index) || index < 0)
					continue;

				// Quotes, whitespace, slashes, backslashes and asterisks are trimmed from both
				// ends, so "\"ch1.html\"" becomes ch1.html. Text after a second '=' is lost.
				var value = rowItems[1].Trim(new[]{ '"', '\r', '\n', '\t', ' ', '\\', '/', '*' });

				if (string.IsNullOrEmpty(value))
					continue;

				item.DocRef = value;
				item.PaperPageNumber = index;
				array.PaperPageDescriptorList.Add(item);
			}

			return array;
		}

		static string RemoveComments(string jsString)
		{
			var blockComments = @"/\*(.*?)\*/";
			var lineComments = @"//(.*?)\r?\n";	
			var strings = @"""((\\[^\n]|[^""\n])*)""";
			var verbatimStrings = @"@(""[^""]*"")+";
	
			// One combined pattern ensures that comment markers inside string literals match as
			// strings and stay. Line comments become a newline and block comments vanish.
			return Regex.Replace(jsString, 
				blockComments + "|" + lineComments + "|" + strings + "|" + verbatimStrings,
				me => 
				{
					if (me.Value.StartsWith("/*") || me.Value.StartsWith("//"))
					  return me.Value.StartsWith("//") ? System.Environment.NewLine : "";
					// Keep the literal strings
					return me.Value;
				},
				RegexOptions.Singleline
			);
		}
	}
}
