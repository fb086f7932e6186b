/*
 * Immutable hypermedia link of relation, target and verb, with value equality so duplicate links
 * collapse in a HashSet.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelsaVik.Services.Common.ResourceObjects
{
    [DataContract]
    [JsonObject(MemberSerialization.OptIn)]
    public class LinkResource : IEquatable<LinkResource>
    {
        [JsonProperty("rel")]
        [DataMember]
        public string Rel { get; private set; }

        [JsonProperty("href")]
        [DataMember]
        public string HRef { get; private set; }

        /// <summary>
        /// StringEnumConverter writes the verb as a string, using the UpperCaseNamingStrategy type
        /// as its naming strategy.
        /// </summary>
        [JsonProperty("verb"), JsonConverter(typeof (StringEnumConverter), typeof (UpperCaseNamingStrategy))]
        [DataMember]
        public HttpVerb Verb { get; private set; }

        public LinkResource(string hRef, string rel, HttpVerb verb)
        {
            Verb = verb;
            Rel = rel;
            HRef = hRef;
        }

        public bool Equals(LinkResource other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // string.Equals is ordinal and case-sensitive, so "Self" and "self" are different
            // relations.
            return string.Equals(Rel, other.Rel) && string.Equals(HRef, other.HRef) && Verb == other.Verb;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Requires the exact same runtime type, so an instance of a subclass never equals a
            // plain LinkResource.
            if (obj.GetType() != GetType())
                return false;

            return Equals((LinkResource)obj);
        }

        public override int GetHashCode()
        {
            // Overflow from the 397 multiplications wraps instead of throwing.
            unchecked
            {
                // Uses the same three fields as Equals, so equal links hash alike, and a null Rel
                // or HRef adds 0.
                var hashCode = (Rel != null ? Rel.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (HRef != null ? HRef.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)Verb;
                return hashCode;
            }
        }
    }
}
