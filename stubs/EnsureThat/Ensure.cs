// Stand-in for EnsureThat (package not served): argument checks that throw ArgumentNullException or
// ArgumentException naming the argument, with an extra message when one is given.
using System;

namespace EnsureThat
{
    public static class Ensure
    {
        public static Param<T> That<T>(T value, string name = "") => new Param<T>(name, value);
    }

    public class Param<T>
    {
        public Param(string name, T value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public T Value { get; }

        public Func<string> ExtraMessage { get; internal set; }

        internal string Message(string text) => ExtraMessage == null ? text : text + " " + ExtraMessage();
    }

    public static class ParamExtensions
    {
        public static Param<T> WithExtraMessageOf<T>(this Param<T> param, Func<string> messageFn)
        {
            param.ExtraMessage = messageFn;
            return param;
        }

        public static Param<string> IsNotNullOrWhiteSpace(this Param<string> param)
        {
            if (param.Value == null)
            {
                throw new ArgumentNullException(param.Name, param.Message("Value can not be null."));
            }
            if (string.IsNullOrWhiteSpace(param.Value))
            {
                throw new ArgumentException(param.Message("The string can't be left empty, null or consist of only whitespaces."), param.Name);
            }
            return param;
        }
    }
}
