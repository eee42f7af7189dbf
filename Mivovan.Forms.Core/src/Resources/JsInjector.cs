/*
 * Produces script text to inject into the reading system page: a stream's whole text, optionally
 * followed by a call to readingSystem.injectReadium or readingSystem.postScript, plus fixed
 * snippets.
 */
using System.IO;

namespace Mivovan.Forms.Core.Resources
{
    public class JsInjector
    {
        public string IsjQuery = "readingSystem.injectReadium();";

        /// <summary>
        /// Runs only when the page has a body element, and then tells readingSystem.injectjQuery
        /// whether window.jQuery exists.
        /// </summary>
        public static string CheckForjQuery = "var result = true; if(document.getElementsByTagName('body').length >0){ if(!window.jQuery){result = false;}readingSystem.injectjQuery(result);}";

        public string GetEvaluateScript(Stream content)
        {
            return ReadFileAsStream(content) + "readingSystem.injectReadium();";
        }

        public string InjectReadium(Stream content)
        {
            return ReadFileAsStream(content) + "readingSystem.postScript();";
        }

        public string InjectJs(Stream content)
        {
            return ReadFileAsStream(content);
        }

        public string ReadFileAsStream(Stream content)
        {
            string fileText;
            // Disposing the StreamReader also disposes the stream passed in, so callers can't
            // reuse that stream afterwards.
            using (var streamReader = new StreamReader(content))
            {
                fileText = streamReader.ReadToEnd();
            }
            return fileText;
        }
    }
}
