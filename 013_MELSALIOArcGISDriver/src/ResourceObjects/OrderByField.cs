using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    public class OrderByField
    {
        /// <summary>
        /// The fully qualified name of the field name to order by 
        /// </summary>
        public string FieldName { get; }

        /// <summary>
        /// How to order the results.
        /// </summary>
        public SortDirection? Direction { get; }

        /// <summary>
        /// Create a new order by field
        /// </summary>
        /// <param name="fieldName">The name of the field to order by</param>
        /// <param name="direction">The order by direction</param>
        /// <exception cref="ArgumentException"><paramref name="fieldName"/> is <c>null</c> or empty</exception>
        public OrderByField(string fieldName, SortDirection? direction = default(SortDirection?))
        {
            // Null and empty names are rejected, but a whitespace-only name passes this check.
            if (string.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentException("Must not be null or empty", nameof(fieldName));
            }

            FieldName = fieldName;
            Direction = direction;
        }

        public override string ToString()
        {
            // With no direction only the bare field name is produced, leaving the order to the
            // server. Ascending and Descending add a suffix, for example "CITY_NAME DESC". Any
            // other enum value adds nothing.
            string value = FieldName;

            if (Direction.HasValue)
            {
                switch (Direction.Value)
                {
                    case SortDirection.Ascending:
                        value += " ASC";
                        break;
                    case SortDirection.Descending:
                        value += " DESC";
                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// A plain string converts implicitly with no direction. A null or empty string throws
        /// ArgumentException at the point of conversion.
        /// </summary>
        public static implicit operator OrderByField(string fieldName)
        {
            return new OrderByField(fieldName);
        }
    }
}
