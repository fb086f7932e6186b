using System;
using Newtonsoft.Json.Linq;

namespace PelsaVik.Services.Common.TypeFactories
{
    /// <summary>
    /// A type factory provides a type when its given a jsonObject and the jsonTypes 
    /// An example of its use is dynamically deserializing a job based on the json Type property.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IJsonCreationFactory<out T>
    {
        /// <summary>
        /// May return null, which the converter treats as a null value.
        /// </summary>
        T Create(Type objectType, JToken token);
    }
}
