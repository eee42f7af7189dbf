/*
 * Provides the platform client credentials as fixed strings, one pair for normal use and one pair
 * for testing.
 */
using Mivovan.Core.Models.Interfaces;

namespace Mivovan.Droid.Services
{
    class AndroidPlatrofmAppConst: IPlatformAppConst
    {
        public string ClientId => "YOUR_CLIENT_ID";
        public string ClientSecret => "YOUR_CLIENT_SECRET";
        public string ClientIdTest => "YOUR_TEST_CLIENT_ID";
        public string ClientSecretTest => "YOUR_TEST_CLIENT_SECRET";
    }
}
