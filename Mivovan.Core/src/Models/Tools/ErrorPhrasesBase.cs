/*
 * Static lookup from error kinds to user-facing Russian messages, filled once by the static
 * constructor before first use.
 */
using System.Collections.Generic;

namespace Mivovan.Core.Models.Tools
{
    public static class ErrorPhrasesBase
    {
        /// <summary>
        /// An ErrorPhrases value with no entry makes the indexer throw KeyNotFoundException; use
        /// TryGetValue for kinds not added below.
        /// </summary>
        public static Dictionary<ErrorPhrases, string> ErrorPhraseText;

        static ErrorPhrasesBase()
        {
            // Add throws on a duplicate key, so each kind may be added only once.
            var v = new Dictionary<ErrorPhrases, string>();
            v.Add(ErrorPhrases.InternetConnectionError,
                "Не удаётся подключиться к интернету.");
            v.Add(ErrorPhrases.SearchAndfilterError,
                "К сожалению, такие учебники не найдены. \nПопробуйте сбросить фильтры или изменить условия поиска.");
            v.Add(ErrorPhrases.TechnicalShopError,
               "Магазин временно недоступен.\nПриносим извинения за возможные неудобства.");
            v.Add(ErrorPhrases.SearchError,
                 "По Вашему запросу ничего не найдено.");
            v.Add(ErrorPhrases.SomeError,
              "Что то пошло не так :(");
            ErrorPhraseText = v;
        }
    }
}
