/*
 * Contract for environment-dependent application values: base, production, stage and test URLs,
 * service roots, client credentials, OAuth endpoint addresses and several allow lists. Some
 * members are settable, such as BaseUrl, Endpoint, WebScheme and Schema, so their values can
 * change at runtime. Which changes raise PropertyChanged depends on the implementation.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Mivovan.Core.Models.Interfaces
{
    public interface IAppConst
    {
        string ProdDomain { get; }

        string ContentBasePathDictionary { get; }

        /// <summary>
        /// Settable, unlike ProdUrl, StageUrl and TestUrl, so the active base address can differ
        /// from the fixed environment URLs.
        /// </summary>
        string BaseUrl { get; set; }

        string ProdUrl { get; }

        string StageUrl { get; }

        string TestUrl { get; }

        string ShopUrl { get; }

        List<string> DomainWhiteList { get; }

        string LocalHost { get; }

        List<string> IdCalnorexList { get; }

        List<string> ReaderWhiteList { get; }

        bool IsProd();

        bool IsDebug { get; set; }

        string Endpoint { get; set; }

        bool IsHttp { get; }

        string WebScheme { get; set; }

        string Schema { get; set; }

        string DistributionRoot { get; }
        string StorageRoot { get; }
        string StatRoot { get; }
        string PingAddress { get; }
        string SocialRoot { get; }
        string EntranceUri { get; }

        void SetWebScheme();
        string BundleSchema { get; }

        string ClientId { get; }
        string ClientSecret { get; }
        string UrlAuthorize { get; }
        string UrlAccessToken { get; }
        string UrlResourceOwnerDetails { get; }
        string RedirectUri { get; }
        string Scope { get; }
        string UrlSignOut { get; }
        string UrlProfile { get; }

        /// <summary>
        /// This event is declared directly rather than inherited from INotifyPropertyChanged, so an
        /// IAppConst reference cannot be passed where INotifyPropertyChanged is expected without a
        /// cast.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
    }
}
