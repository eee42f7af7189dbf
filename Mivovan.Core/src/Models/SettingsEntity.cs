/*
 * User settings serialised to JSON by Newtonsoft.Json, with snake_case keys set by JsonProperty.
 * Initialisers supply the defaults when a key is missing: Wi-Fi-only on, sizes at 1, empty
 * bookmark and note strings and an empty cookie list. The debug settings default to the production
 * API URL.
 */
using System.Collections.ObjectModel;
using System.Net;
using Newtonsoft.Json;

namespace Mivovan.Core.Models
{
    public class SettingsEntity
    {
        [JsonProperty("is_back_from_bag")]
        public bool IsBackFromBag { get; set; }
        [JsonProperty("auto_update_book")]
        public bool AutoUpdateBook { get; set; }
        [JsonProperty("use_proxy")]
        public bool UseProxy { get; set; }
        [JsonProperty("proxy")]
        public ProxyModel ProxyModel { get; set; }
        /// <summary>
        /// The JSON key and the property name differ in orientation; stored files are read through
        /// this key, so renaming either changes what existing settings load.
        /// </summary>
        [JsonProperty("is_listview_horizontal")]
        public bool IsListViewVertical { get; set; }
        [JsonProperty("use_wifi_only")]
        public bool UseWiFiOnly { get; set; } = true;
        [JsonProperty("font_size")]
        public int FontSize { get; set; } = 1;
        [JsonProperty("line_size")]
        public int LineSize { get; set; } = 1;
        [JsonProperty("page_per_container")]
        public int PagePerContainer { get; set; } = 1;

        [JsonProperty("debug_settings")]
        public DebugSettings DebugSettings { get; set; } = new DebugSettings();

        /// <summary>
        /// Bookmarks and notes are each kept as a single string, empty by default.
        /// </summary>
        [JsonProperty("bookmarks")]
        public string Bookmarks { get; set; } = string.Empty;

        [JsonProperty("notes")]
        public string Notes { get; set; } = string.Empty;
        /// <summary>
        /// Holds System.Net.Cookie objects under the cookies key; starts as an empty collection so
        /// it is not null after construction.
        /// </summary>
        [JsonProperty("cookies")]
        public ObservableCollection<Cookie> DownloadCookies { get; set; } = new ObservableCollection<Cookie>();
    }

    public class ProxyModel
    {
        /// <summary>
        /// The key spelling must stay as it is so that stored proxy settings still load.
        /// </summary>
        [JsonProperty("adresss")]
        public string Adress;
        [JsonProperty("port")]
        public string Port;
        [JsonProperty("login")]
        public string Login;
        [JsonProperty("password")]
        public string Password;
    }
    /// <summary>
    /// Has the same URL default as DebugSettingsEntity, plus a flag stored under enable_ext_efu.
    /// </summary>
    public class DebugSettings
    {
        [JsonProperty("use_api_url")]
        public bool UseAPIUrl { get; set; }
        [JsonProperty("api_port")]
        public string APIPort { get; set; } = string.Empty;
        [JsonProperty("api_url")]
        public string APIUrl { get; set; } = "https://media.publisher.example";
        [JsonProperty("enable_ext_efu")]
        public bool IsExtEfu { get; set; }
    }
}
