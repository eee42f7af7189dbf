/*
 * Supplies the app's server addresses and OAuth settings, choosing between test and production
 * values from BaseUrl. The constructor loads the settings store, takes BaseUrl from its debug API
 * URL and fixes the web scheme to https. Each OAuth getter checks on every call whether BaseUrl
 * contains the test or stage domain. If it does, the getter returns the test client credentials
 * and test identity-server endpoints; otherwise it returns the production ones. Because the
 * getters read BaseUrl on each call, changing BaseUrl later switches all of them together.
 */
using Mivovan.Core.Models.Interfaces;
using System.Collections.Generic;

namespace Mivovan.Core.Models
{
    public class AppConst : AppConstBase, IAppConst
    {
        /// <summary>
        /// Source of the content directory exposed as ContentBasePathDictionary.
        /// </summary>
        private readonly IAppContentProvider _appContentProvider;
        /// <summary>
        /// Platform-specific constants holding the production and test client id and secret that
        /// GetClientId and GetClientSecret choose between.
        /// </summary>
        private readonly IPlatformAppConst _appConst;
        /// <summary>
        /// Only used in the constructor, where it is loaded to obtain the initial BaseUrl.
        /// </summary>
        private readonly IAppSettings _appSettings;

        //Стенд
        private const string AuthUrlProd = "https://id.publisher.example/oauth2/server/authorize";
        private const string AccessUrlProd = "https://id.publisher.example/oauth2/server/token";
        private const string ResourceUrlProd = "https://id.publisher.example/oauth2/server/resource";
        private const string SignoutUrlProd = "https://id.publisher.example/signout";
        private const string ProfileUrlProd = "https://id.publisher.example/profile";

        /// <summary>
        /// Test counterparts of the production endpoints above, picked whenever BaseUrl contains
        /// TestDomain or StageDomain, so the stage stand uses these too.
        /// </summary>
        private const string AuthUrlTest = "https://dev-id.publisher.example/oauth2/server/authorize";
        private const string AccessUrlTest = "https://dev-id.publisher.example/oauth2/server/token";
        private const string ResourceUrlTest = "https://dev-id.publisher.example/oauth2/server/resource";
        private const string SignoutUrlTest = "https://dev-id.publisher.example/signout";
        private const string ProfileUrlTest = "https://dev-id.publisher.example/profile";

        /// <summary>
        /// Bare host names matched with Contains against BaseUrl, not full URLs; a BaseUrl equal to
        /// TestUrl or StageUrl contains one of them.
        /// </summary>
        private const string TestDomain = "dev.media.publisher.example";
        private const string StageDomain = "stage.media.publisher.example";

        /// <summary>
        /// Host only; IsProd compares BaseUrl with ProdUrl, which includes the scheme, not with
        /// this value.
        /// </summary>
        public string ProdDomain => "media.publisher.example";

        public AppConst(IAppContentProvider appContentProvider, IPlatformAppConst appConst,
            IAppSettings appSettings)
        {
            _appContentProvider = appContentProvider;
            _appConst = appConst;
            _appSettings = appSettings;
            // Settings are loaded before Settings is read on the next line, so BaseUrl reflects
            // the stored debug API URL.
            _appSettings.LoadSettings();
            BaseUrl = appSettings.Settings.DebugSettings.APIUrl;
            // With IsHttp false, GetScheme on the next statement yields "https"; SetWebScheme in
            // the base class can toggle it later.
            IsHttp = false;

            WebScheme = GetScheme();
        }

        /// <summary>
        /// Директория, в которой хранится HTML-версия бесплатных курсов
        /// </summary>
        public string ContentBasePathDictionary => _appContentProvider.Schema;

        /// <summary>
        /// These explicit interface members are reachable only through an IAppConst reference;
        /// Scope and UrlProfile are the public ones.
        /// </summary>
        string IAppConst.BundleSchema => BundleSchema;

        string IAppConst.ClientId => GetClientId();

        string IAppConst.ClientSecret => GetClientSecret();

        string IAppConst.UrlAuthorize => GetAuthUrl();

        string IAppConst.UrlAccessToken => GetAccessUrl();

        string IAppConst.UrlResourceOwnerDetails => GetResourceUrl();

        /// <summary>
        /// Custom-scheme redirect for the OAuth flow; the same string is also listed in
        /// IdCalnorexList.
        /// </summary>
        string IAppConst.RedirectUri => "mivovan://oauth/";

        public string Scope => "profile";

        string IAppConst.UrlSignOut => GetSignoutUrl();
        /// <summary>
        /// Public, and it applies the same test/stage check as the interface getters.
        /// </summary>
        public string UrlProfile => GetProfileUrl();

        /// <summary>
        /// IsProd compares BaseUrl with this exact string, so any variant with a trailing slash or
        /// another scheme does not count as production.
        /// </summary>
        public string ProdUrl => "https://media.publisher.example";

        public string StageUrl => "https://stage.media.publisher.example";

        public string TestUrl => "https://dev.media.publisher.example";

        /// <summary>
        /// Ссылка на магазин
        /// </summary>
        public string ShopUrl => "https://shop.publisher.example/elektronnye-knigi182";

        /// <summary>
        /// Список разрешенных внешних доменов
        /// </summary>
        public List<string> DomainWhiteList
        {
            // A new list is built on each read, so a caller that modifies it does not affect later
            // reads.
            get
            {
                var result = new List<string>(2);
                result.Add("platform.example");
                result.Add("sbercloud.ru");
                return result;
            }
        }

        /// <summary>
        /// Разрешенный локальный домен
        /// </summary>
        public string LocalHost => "http://127.0.0.1";

        /// <summary>
        /// Список разрешенных доменов АИС
        /// </summary>
        public List<string> IdCalnorexList
        {
            // Mixes a host name with the app's OAuth redirect URI, and builds a fresh list on
            // every read.
            get
            {
                var result = new List<string>(1);
                result.Add("id.publisher.example");
                result.Add("mivovan://oauth/");
                return result;
            }
        }

        public List<string> ReaderWhiteList
        {
            // Entries are query-string fragments rather than hosts.
            get
            {
                var result = new List<string>(3);
                result.Add("?path=");
                result.Add("&endpoint=");
                result.Add("?token=");
                return result;
            }
        }

        /// <summary>
        /// Uses exact equality, while the getters use substring matches. A BaseUrl that is neither
        /// test, nor stage, nor exactly ProdUrl therefore makes IsProd false but still yields
        /// production credentials.
        /// </summary>
        public bool IsProd()
        {
            return BaseUrl == ProdUrl;
        }

        /// <summary>
        /// Example: a BaseUrl equal to StageUrl contains StageDomain, so ClientIdTest is returned;
        /// one equal to ProdUrl contains neither domain and gets ClientId.
        /// </summary>
        private string GetClientId()
        {
            var result = "";
            // This check and the checks below compare against bare domains. All fall back to
            // production values for any other BaseUrl.
            if (BaseUrl.Contains(TestDomain) || BaseUrl.Contains(StageDomain))
            {
                result = _appConst.ClientIdTest;
            }
            else
            {
                result = _appConst.ClientId;
            }

            return result;
        }

        /// <summary>
        /// Same selection rule as GetClientId, applied to the secret.
        /// </summary>
        private string GetClientSecret()
        {
            var result = "";
            if (BaseUrl.Contains(TestDomain) || BaseUrl.Contains(StageDomain))
            {
                result = _appConst.ClientSecretTest;
            }
            else
            {
                result = _appConst.ClientSecret;
            }

            return result;
        }

        /// <summary>
        /// Uses the same rule as GetAccessUrl, so the authorize and token steps of OAuth always hit
        /// the same identity server.
        /// </summary>
        private string GetAuthUrl()
        {
            var result = "";
            if (BaseUrl.Contains(TestDomain) || BaseUrl.Contains(StageDomain))
            {
                result = AuthUrlTest;
            }
            else
            {
                result = AuthUrlProd;
            }

            return result;
        }

        /// <summary>
        /// Token endpoint, chosen by the same test/stage check.
        /// </summary>
        private string GetAccessUrl()
        {
            var result = "";
            if (BaseUrl.Contains(TestDomain) || BaseUrl.Contains(StageDomain))
            {
                result = AccessUrlTest;
            }
            else
            {
                result = AccessUrlProd;
            }

            return result;
        }

        /// <summary>
        /// Resource-owner endpoint, chosen by the same test/stage check.
        /// </summary>
        private string GetResourceUrl()
        {
            var result = "";
            if (BaseUrl.Contains(TestDomain) || BaseUrl.Contains(StageDomain))
            {
                result = ResourceUrlTest;
            }
            else
            {
                result = ResourceUrlProd;
            }

            return result;
        }

        /// <summary>
        /// Sign-out page, chosen by the same test/stage check.
        /// </summary>
        private string GetSignoutUrl()
        {
            var result = "";
            if (BaseUrl.Contains(TestDomain) || BaseUrl.Contains(StageDomain))
            {
                result = SignoutUrlTest;
            }
            else
            {
                result = SignoutUrlProd;
            }

            return result;
        }

        /// <summary>
        /// Public, unlike the other getters, and also read through UrlProfile.
        /// </summary>
        public string GetProfileUrl()
        {
            var result = "";
            if (BaseUrl.Contains(TestDomain) || BaseUrl.Contains(StageDomain))
            {
                result = ProfileUrlTest;
            }
            else
            {
                result = ProfileUrlProd;
            }

            return result;
        }
    }
}
