using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace PelsaVik.ArcFMSolutionCenter.Tests
{
    /// <summary>
    /// Any interface, recording the calls made on it: a Task comes back completed (Task&lt;bool&gt; with
    /// true), a property with the value given in Values, anything else with its default.
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        public List<(string Name, object[] Args)> Calls { get; } = new List<(string, object[])>();

        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public static (T Proxy, Fake<T> Fake) Create(params (string Name, object Value)[] values)
        {
            var proxy = DispatchProxy.Create<T, Fake<T>>();
            var fake = (Fake<T>)(object)proxy;
            foreach (var (name, value) in values)
                fake.Values["get_" + name] = value;
            return (proxy, fake);
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Add((targetMethod.Name, args));
            if (Values.TryGetValue(targetMethod.Name, out var value))
                return value;
            if (targetMethod.ReturnType == typeof(Task))
                return Task.CompletedTask;
            if (targetMethod.ReturnType == typeof(Task<bool>))
                return Task.FromResult(true);
            return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
        }
    }
}
