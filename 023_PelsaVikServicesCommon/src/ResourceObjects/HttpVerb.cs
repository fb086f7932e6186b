/*
 * Lists the HTTP methods a LinkResource can advertise, marked for DataContract serialization of
 * enum values.
 */
using System.Runtime.Serialization;

namespace PelsaVik.Services.Common.ResourceObjects
{
    [DataContract]
    public enum HttpVerb
    {
        [EnumMember]
        Get,
        [EnumMember]
        Post,
        [EnumMember]
        Put,
        [EnumMember]
        Delete,
        [EnumMember]
        Head,
        /// <summary>
        /// EnumMember has no Value set, so this member serializes under its own name, Option.
        /// </summary>
        [EnumMember]
        Option,
        [EnumMember]
        Patch,
        [EnumMember]
        Trace
    }
}
