using Mivovan.Core.Services.DataBase.@interface;
using SQLite;

namespace Mivovan.Core.Models
{
    /// <summary>
    /// A book stored locally in SQLite. Versions, state and progress track downloads and updates.
    /// </summary>
    public class BookEntity : IEntity
    {
        /// <summary>
        /// Идентификатор в БД приложения
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Title { get; set; }

        public string UMK { get; set; }

        public string Subject { get; set; }

        /// <summary>
        /// Класс
        /// </summary>
        public string Grade { get; set; }

        /// <summary>
        /// Автор (ы)
        /// </summary>
        public string Authors { get; set; }

        public string Lessons { get; set; }

        public string Units { get; set; }

        /// <summary>
        /// Год выпуска
        /// </summary>
        public string Year { get; set; }

        /// <summary>
        /// Only the spelling of the name and the column is relied on here.
        /// </summary>
        public string ExternalRiderId { get; set; }

        public string CatalogId { get; set; }

        public string ISBN { get; set; }

        /// <summary>
        /// Идентификатор ВЦП
        /// </summary>
        public string VCP { get; set; }

        public string PageCol { get; set; }

        public string UDK { get; set; }

        public string BBK { get; set; }

        public string FederalList { get; set; }
        public string BookToken { get; set; }
        public string OnlineReadingUrl { get; set; }


        public string Format { get; set; }

        public string Description { get; set; }

        public string Publisher { get; set; }

        /// <summary>
        /// Тип контента книг из ПИК и пользовательских
        /// </summary>
        public string ContentType { get; set; }

        public string Access { get; set; }

        /// <summary>
        /// Ссылка на обложку
        /// </summary>
        public string Cover { get; set; }

        public string Thumb { get; set; }

        /// <summary>
        /// Ссылка на доступ к книге через OPF
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// Ссылка на загрузку книги с ПИКа
        /// </summary>
        public string DownloadUrl { get; set; }
        /// <summary>
        /// Ссылка на загружаемую книгу
        /// </summary>
        public string DownloadingUrl { get; set; }
        public string DownloadError { get; set; }

        /// <summary>
        /// Уникальный Id книги
        /// </summary>
        public string Udid { get; set; }

        /// <summary>
        /// Идентификатор пользователя книги
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// The local download state of the book. ServerBookState keeps the server's raw status as
        /// text.
        /// </summary>
        public BookStatus State { get; set; }

        public string ServerBookState { get; set; }

        /// <summary>
        /// Текущая версия книги
        /// </summary>
        public double LocalVersion { get; set; }

        /// <summary>
        /// The version now being downloaded. It is kept apart from LocalVersion, so the current
        /// copy stays known until the download ends.
        /// </summary>
        public double DownloadingVersion { get; set; }

        /// <summary>
        /// Версия книги на сервере
        /// </summary>
        public double ServerVersion { get; set; }

        /// <summary>
        /// Прогресс загрузки
        /// </summary>
        public double Progress { get; set; }

        /// <summary>
        /// Дата создания (получения?) книги
        /// </summary>
        public string CreatedAt { get; set; }

        /// <summary>
        /// Дата окончания действия книги
        /// </summary>
        public string ExpireAt { get; set; }

        /// <summary>
        /// Отключен ли доступ к тулбару
        /// </summary>
        public bool ToolbarDisabled { get; set; }

        /// <summary>
        /// Размер в мегабайтах
        /// </summary>
        public long Size { get; set; }
        /// <summary>
        /// Псевдоним формы обучения
        /// </summary>
        public string Slug { get; set; }

        /// <summary>
        /// The last document the user opened, for resuming reading.
        /// </summary>
        public string LastDocRef { get; set; }

        /// <summary>
        /// Номенклатурный номер
        /// </summary>
        public string Nomenklatura { get; set; }
    }

    /// <summary>
    /// The same columns as BookEntity, stored in a separate table for demo books.
    /// </summary>
    public class DemoBookEntity:BookEntity{}
}
