using System;
using System.Collections.Generic;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;

namespace PelsaVik.Metrics.Application
{
    /// <summary>
    /// Stamps every telemetry item with the session id and then with whatever the subclass added,
    /// in the order it was added.
    /// </summary>
    public abstract class EnvironmentInitializerBase : ITelemetryInitializer
    {
        private readonly List<Action<ITelemetry>> _initializers = new List<Action<ITelemetry>>();

        protected EnvironmentInitializerBase(Guid sessionId)
        {
            Add(telemetry => telemetry.Context.Session.Id = sessionId.ToString());
        }

        protected void Add(Action<ITelemetry> initializer)
        {
            _initializers.Add(initializer);
        }

        protected void AddProperty(string name, string value)
        {
            Add(telemetry => telemetry.Context.GlobalProperties[name] = value);
        }

        public void Initialize(ITelemetry telemetry)
        {
            foreach (var initializer in _initializers)
            {
                initializer(telemetry);
            }
        }
    }
}
