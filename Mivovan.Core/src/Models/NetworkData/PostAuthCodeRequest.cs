/*
 * Builds the JSON body for an auth code request: a clientId plus a credentials object with
 * distribution, id and storage scope lists. The constructor creates the credentials, and the scope
 * methods fill its lists before serialization.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Mivovan.Core.Models.NetworkData
{
    public class PostAuthCodeRequest
    {
        [JsonProperty("clientId")]
        public string ClientId { get; set; }
        [JsonProperty("credentials")]
        public PostAuthCodeCredentials Credentials { get; private set; }

        /// <summary>
        /// Credentials has a private setter, so this instance is the only one. The scope methods
        /// can therefore use it without a null check.
        /// </summary>
        public PostAuthCodeRequest()
        {
            Credentials = new PostAuthCodeCredentials();
        }

        /// <summary>
        /// Replaces the list rather than appending: DistributionScope("a", "b") then
        /// DistributionScope("c") leaves ["c"], and calling it with no arguments empties the list.
        /// </summary>
        public void DistributionScope(params string[] scopes)
        {
            Credentials.DistributionScopes.Clear();
            foreach (var scope in scopes)
                Credentials.DistributionScopes.Add(scope);
        }

        /// <summary>
        /// Same replace-not-append rule, applied to the id scopes.
        /// </summary>
        public void IdScope(params string[] scopes)
        {
            Credentials.IdScopes.Clear();
            foreach (var scope in scopes)
                Credentials.IdScopes.Add(scope);
        }

        /// <summary>
        /// Same replace-not-append rule, applied to the storage scopes.
        /// </summary>
        public void StorageScope(params string[] scopes)
        {
            Credentials.StorageScopes.Clear();
            foreach (var scope in scopes)
                Credentials.StorageScopes.Add(scope);
        }
        public class PostAuthCodeCredentials
        {
            /// <summary>
            /// Starting with empty lists means unused scopes serialize as [] rather than null. The
            /// lists keep public setters, though, so assigning null to one would make the matching
            /// scope method throw.
            /// </summary>
            public PostAuthCodeCredentials()
            {
                DistributionScopes = new List<string>();
                IdScopes = new List<string>();
                StorageScopes = new List<string>();
            }

            [JsonProperty("distribution")]
            public List<string> DistributionScopes { get; set; }
            [JsonProperty("id")]
            public List<string> IdScopes { get; set; }
            [JsonProperty("storage")]
            public List<string> StorageScopes { get; set; }
        }
    }
}
