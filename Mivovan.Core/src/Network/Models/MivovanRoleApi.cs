/*
 * Models for fetching roles: MivovanRoleRequest is an empty GET whose Request attribute gives the
 * roles URI. The reply deserializes into RoleResponse, whose roles array fills a
 * MivovanRoleCollectionResponse list.
 */
using System;
using System.Collections.Generic;
using Mivovan.Core.Network.Common;
using Mivovan.Core.Network.Models.interfaces;
using Newtonsoft.Json;

namespace Mivovan.Core.Network.Models
{
    #region Response

    public class MivovanRoleCollectionResponse : List<MivovanRoleResponse>, INetworkResponse
    {
        /// <summary>
        /// Copies each item of result into the list; a null result gives an empty list.
        /// </summary>
        public MivovanRoleCollectionResponse(IEnumerable<MivovanRoleResponse> result)
        {
            if (result == null)
            {
                return;
            }
            foreach (var item in result)
            {
                base.Add(item);
            }
        }
    }

    [Request(HttpMethodEnum.Get, "api.{baseurl}/api/roles")]
    public class MivovanRoleRequest : INetworkRequest
    {
    }

    public class RoleResponse : INetworkResponse
    {
        [JsonProperty("roles")]
        public MivovanRoleCollectionResponse RoleCollectionResponse { get; set; }

        /// <summary>
        /// Kept as a string, so total_count is not parsed as a number here.
        /// </summary>
        [JsonProperty("total_count")]
        public String TotalCount { get; set; }
    }

    public class MivovanRoleResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("symbol")]
        public string Symbol { get; set; }
    }

    #endregion
}
