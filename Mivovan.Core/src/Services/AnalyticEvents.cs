/*
 * Holds string names for analytics, matching the string event name and string dictionary of
 * IAnalytics.LogEvent. AnalyticEvents names actions such as opening a book or finishing a
 * download. AnalyticProperties holds names such as user_os and user_sha1. AnalyticTags holds
 * per-event names. Every member is const, so its value is compiled into each assembly that uses
 * it. Changing a string therefore changes the name sent to analytics, and callers must be rebuilt.
 */
namespace Mivovan.Core.Services
{
    /// <summary>
    /// Event values are lowercase snake_case, and most screens have an open_ event; for example,
    /// OpenShop is open_shop.
    /// </summary>
    public static class AnalyticEvents
    {
        public const string Login = "login";
        public const string Logout = "logout";
        public const string OpenAuth = "open_auth";
        public const string OpenProfile = "open_profile";
        public const string OpenDemo = "open_demo";
        public const string OpenActivationCode = "open_activation_code";
        public const string ActivationCode = "activation_code";
        public const string OpenHelp = "open_help";
        public const string OpenUserAgreement = "open_user_agreement";
        public const string OpenInteractive = "open_interactive";
        public const string OpenSchoolbag = "open_schoolbag";
        public const string DownloadAllBooks = "download_all_books";
        public const string DownloadBookStarted = "download_book_started";
        public const string DownloadBookStopped = "download_book_stopped";
        public const string DownloadBookFinished = "download_book_finished";
        public const string GetDownloadBookSpeed = "get_download_book_speed";
        public const string DownloadBookFailed = "download_book_failed";
        public const string BookDeleted = "book_deleted";
        public const string OpenShowcase = "open_showcase";
        public const string ShowcaseBookAdd = "showcase_book_add";
        public const string OpenShop = "open_shop";
        public const string GoToWebShop = "go_to_web_shop";
        public const string OpenBook = "open_book";
        public const string CloseBook = "close_book";
        public const string AddBookmark = "add_bookmark";
        public const string AddNote = "add_note";
        public const string RemoveBookmark = "remove_bookmark";
        public const string RemoveNote = "remove_note";
        public const string AppSettings = "app_settings";
        public const string OpenAppSettings = "open_app_settings";
        public const string OpenDebugSettings = "open_debug_settings";
        /// <summary>
        /// The constant name and its value differ: OrientationChange is logged as
        /// screen_orientation_change.
        /// </summary>
        public const string OrientationChange = "screen_orientation_change";
    }

    /// <summary>
    /// Every value here starts with user_ except Orientation, which is screen_orientation.
    /// </summary>
    public static class AnalyticProperties
    {
        public const string OS = "user_os";
        public const string UserType = "user_type";
        public const string UserSha1 = "user_sha1";
        /// <summary>
        /// Holds the same string as AnalyticTags.ScreenOrientation, so the two constants cannot be
        /// told apart at runtime.
        /// </summary>
        public const string Orientation = "screen_orientation";
    }

    /// <summary>
    /// Mixes dictionary keys such as book_title and product_id with plain value strings: online,
    /// offline, success, true and false.
    /// </summary>
    public static class AnalyticTags
    {
        public const string BookTitle = "book_title";
        public const string BookUdid = "book_udid";
        public const string BookNum = "book_num";
        public const string BookMode = "book_mode";
        public const string BookPath = "book_path";
        public const string BookDownloadUrl = "book_download_url";
        public const string BookDownloadSpeed = "book_download_speed";
        public const string BookReadTime = "book_read_time";
        public const string Online = "online";
        public const string Offline = "offline";
        public const string Success = "success";
        /// <summary>
        /// Booleans are written as text because an event dictionary holds only strings.
        /// </summary>
        public const string True = "true";
        public const string False = "false";
        public const string ProductId = "product_id";
        public const string ProductReceipt = "product_receipt";
        public const string Price = "price";
        public const string ScreenOrientation = "screen_orientation";
    }
}
