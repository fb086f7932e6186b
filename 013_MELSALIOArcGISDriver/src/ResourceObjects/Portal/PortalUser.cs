/*
 * Describes a portal user as read from JSON, with each property bound to the key in its
 * JsonProperty attribute. Coded fields such as role, level, access, units and provider use
 * ArcGisConstant subclasses. Timestamps go through UnixTimestampMillisConverter, and the user's
 * groups are nested PortalGroup objects.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MELSALIO.ArcGIS.Driver.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Portal
{
    public class PortalUser
    {
        [JsonProperty("username")]
        public string UserName { get; set; }

        // ReSharper disable once InconsistentNaming
        [JsonProperty("fullname")]
        public string FullName { get; set; }

        [JsonProperty("availableCredits")]
        public decimal AvailableCredits { get; set; }

        [JsonProperty("assignedCredits")]
        public decimal AssignedCredits { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("preferredView")]
        public PortalPreferredView PreferredView { get; set; }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("idpUsername")]
        public string IdpUsername { get; set; }

        /// <summary>
        /// Nullable, so a missing or null favGroupId stays null, unlike the non-nullable Guid id of
        /// PortalGroup.
        /// </summary>
        [JsonProperty("favGroupId")]
        public Guid? FavGroupId { get; set; }

        /// <summary>
        /// Not nullable, so a missing lastLogin leaves DateTimeOffset's default value.
        /// </summary>
        [JsonProperty("lastLogin")]
        [JsonConverter(typeof(UnixTimestampMillisConverter))]
        public DateTimeOffset LastLogin { get; set; }

        // ReSharper disable once InconsistentNaming
        [JsonProperty("mfaEnabled")]
        public bool MfaEnabled { get; set; }

        [JsonProperty("access")]
        public PortalAccessLevel Access { get; set; }

        /// <summary>
        /// Storage figures are long, so values beyond the int range are kept.
        /// </summary>
        [JsonProperty("storageUsage")]
        public long StorageUsage { get; set; }

        [JsonProperty("storageQuota")]
        public long StorageQuota { get; set; }

        [JsonProperty("orgId")]
        public string OrgId { get; set; }

        /// <summary>
        /// Role is held as a constant such as org_admin, while roleId carries a separate plain
        /// string.
        /// </summary>
        [JsonProperty("role")]
        public PortalUserRole Role { get; set; }

        /// <summary>
        /// Privileges stay as raw strings with no constant type.
        /// </summary>
        [JsonProperty("privileges")]
        public IReadOnlyList<string> Privileges { get; set; }

        [JsonProperty("roleId")]
        public string RoleId { get; set; }

        /// <summary>
        /// Level wraps the text "1" or "2" rather than an integer.
        /// </summary>
        [JsonProperty("level")]
        public PortalUserLevel Level { get; set; }

        [JsonProperty("disabled")]
        public bool Disabled { get; set; }

        [JsonProperty("units")]
        public PortalUnitsOfMeasure Units { get; set; }

        [JsonProperty("tags")]
        public IReadOnlyList<string> Tags { get; set; }

        [JsonProperty("culture")]
        public string Culture { get; set; }

        // ReSharper disable once InconsistentNaming
        [JsonProperty("region")]
        public string Region { get; set; }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        [JsonProperty("thumbnail")]
        public string Thumbnail { get; set; }

        [JsonProperty("created")]
        [JsonConverter(typeof(UnixTimestampMillisConverter))]
        public DateTimeOffset Created { get; set; }

        [JsonProperty("modified")]
        [JsonConverter(typeof(UnixTimestampMillisConverter))]
        public DateTimeOffset Modified { get; set; }

        /// <summary>
        /// Each nested group brings its own userMembership object.
        /// </summary>
        [JsonProperty("groups")]
        public IReadOnlyList<PortalGroup> Groups { get; set; }

        [JsonProperty("provider")]
        public PortalIdentityProvider Provider { get; set; }
    }
}
