/*
 * Describes a portal group as read from JSON, with each property bound to the key named in its
 * JsonProperty attribute. Timestamps go through UnixTimestampMillisConverter, and coded values
 * such as access and sort order use ArcGisConstant subclasses. The user membership is a nested
 * PortalUserMembership.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MELSALIO.ArcGIS.Driver.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Portal
{
    public class PortalGroup
    {
        /// <summary>
        /// The id text must be readable as a Guid, or deserialization of the group fails.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("isInvitationOnly")]
        public bool IsInvitationOnly { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }

        // ReSharper disable once InconsistentNaming
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("snippet")]
        public string Snippet { get; set; }

        [JsonProperty("tags")]
        public IReadOnlyList<string> Tags { get; set; }

        // ReSharper disable once InconsistentNaming
        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("sortField")]
        public string SortField { get; set; }

        [JsonProperty("sortOrder")]
        public PortalSortOrder SortOrder { get; set; }

        [JsonProperty("isViewOnly")]
        public bool IsViewOnly { get; set; }

        /// <summary>
        /// Bound to the shorter key isFav.
        /// </summary>
        [JsonProperty("isFav")]
        public bool IsFavorite { get; set; }

        [JsonProperty("thumbnail")]
        public string Thumbnail { get; set; }

        /// <summary>
        /// Created and Modified are not nullable, so a missing key leaves DateTimeOffset's default
        /// value.
        /// </summary>
        [JsonProperty("created")]
        [JsonConverter(typeof(UnixTimestampMillisConverter))]
        public DateTimeOffset Created { get; set; }

        [JsonProperty("modified")]
        [JsonConverter(typeof(UnixTimestampMillisConverter))]
        public DateTimeOffset Modified { get; set; }

        [JsonProperty("access")]
        public PortalAccessLevel Access { get; set; }

        [JsonProperty("userMembership")]
        public PortalUserMembership UserMembership { get; set; }

        [JsonProperty("protected")]
        public bool IsProtected { get; set; }

        [JsonProperty("autoJoin")]
        public bool AutoJoin { get; set; }
    }
}
