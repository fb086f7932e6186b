/*
 * Reads a JSON object as the right concrete FeatureEditResource subclass by looking at its edit
 * type property. The property's string is matched against the EnumMember values of
 * FeatureEditType, and the matching case decides which empty subclass instance Create returns. The
 * base JsonCreationConverter then fills that instance from the same JSON.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelsaVik.Redlining.Contracts.Resources;

namespace PelsaVik.Redlining.Contracts.Converters
{
    public class FeatureEditResourceConverter : JsonCreationConverter<FeatureEditResource>
    {
        protected override FeatureEditResource Create(Type objectType, JObject jsonObject)
        {
            FeatureEditResource target = null;
            var editTypeToken = jsonObject[FeatureEditResource.EditTypeJsonPropertyName];

            // With no type property in the object, target stays null and Create returns null.
            if (editTypeToken != null)
            {
                // The match ignores case, so "insert" and "INSERT" both give
                // FeatureEditType.Insert. An unknown string such as "replace" throws before any
                // instance is made.
                if (!TryParseEnum(editTypeToken.Value<string>(), out FeatureEditType editType))
                {
                    throw new JsonSerializationException($"Invalid edit type value '{editTypeToken.Value<string>()}'");
                }

                // TryParseEnum only yields declared member names, so editType is one of these
                // three cases.
                switch (editType)
                {
                    case FeatureEditType.Insert:
                        target = new FeatureEditResource.Insert();
                        break;
                    case FeatureEditType.Update:
                        target = new FeatureEditResource.Update();
                        break;
                    case FeatureEditType.Delete:
                        target = new FeatureEditResource.Delete();
                        break;
                }
            }

            return target;
        }

        /// <summary>
        /// Walks each declared name of T and reads that field's EnumMember value. It returns the
        /// first member whose value matches the input, or default(T) with false if none does. It
        /// expects every member of T to carry EnumMemberAttribute.
        /// </summary>
        private static bool TryParseEnum<T>(string value, out T enumValue)
        {
            var enumType = typeof(T);

            foreach (var name in Enum.GetNames(enumType))
            {
                var enumMemberAttribute = enumType.GetTypeInfo().GetDeclaredField(name).GetCustomAttribute<EnumMemberAttribute>(true);
                if (EquivalentString(enumMemberAttribute.Value, value))
                {
                    enumValue = (T)Enum.Parse(enumType, name);
                    return true;
                }
            }

            enumValue = default(T);
            return false;
        }

        /// <summary>
        /// Uses current-culture comparison ignoring case. Two null strings compare as equal.
        /// </summary>
        private static bool EquivalentString(string a, string b)
        {
            return string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase) == 0;
        }
    }
}
