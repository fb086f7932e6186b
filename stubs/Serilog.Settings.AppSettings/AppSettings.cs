// Stand-in for Serilog.Settings.AppSettings (package not served): configures a logger from the
// appSettings keys "serilog:minimum-level", "serilog:using:NAME" (an assembly holding sinks) and
// "serilog:write-to:SINK" with "serilog:write-to:SINK.ARGUMENT" values, the sink being an extension
// method of LoggerSinkConfiguration in a named assembly.
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Serilog.Configuration;
using Serilog.Events;

namespace Serilog
{
    public static class AppSettingsLoggerConfigurationExtensions
    {
        public static LoggerConfiguration AppSettings(this LoggerSettingsConfiguration settingConfiguration) =>
            settingConfiguration.Settings(new AppSettingsSettings());

        private class AppSettingsSettings : ILoggerSettings
        {
            private const string Prefix = "serilog:";

            /// <summary>
            /// Only the minimum-level, using and write-to keys are read here.
            /// Serilog.Settings.AppSettings also applies enrich, filter, audit-to and minimum-level
            /// override keys, which this stub ignores.
            /// </summary>
            public void Configure(LoggerConfiguration loggerConfiguration)
            {
                var settings = ConfigurationManager.AppSettings;
                var keys = settings.AllKeys.Where(key => key != null && key.StartsWith(Prefix)).ToList();
                var minimumLevel = settings[Prefix + "minimum-level"];
                if (minimumLevel != null)
                {
                    loggerConfiguration.MinimumLevel.Is((LogEventLevel)Enum.Parse(typeof(LogEventLevel), minimumLevel, true));
                }

                var assemblies = keys.Where(key => key.StartsWith(Prefix + "using:")).Select(key => Assembly.Load(new AssemblyName(settings[key]))).ToList();
                // A sink is set up here only when its bare write-to key is present. The library
                // also sets up a sink that is named only by its argument keys, such as
                // write-to:File.path.
                foreach (var sink in keys.Where(key => key.StartsWith(Prefix + "write-to:") && !key.Contains(".")))
                {
                    var name = sink.Substring((Prefix + "write-to:").Length);
                    var arguments = keys.Where(key => key.StartsWith(sink + "."))
                        .ToDictionary(key => key.Substring(sink.Length + 1), key => settings[key], StringComparer.OrdinalIgnoreCase);
                    var method = assemblies.SelectMany(assembly => assembly.GetExportedTypes())
                        .Where(type => type.IsDefined(typeof(ExtensionAttribute), false))
                        .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                        .Where(m => m.Name == name && m.GetParameters().FirstOrDefault()?.ParameterType == typeof(LoggerSinkConfiguration))
                        .Where(m => m.GetParameters().Skip(1).All(p => p.IsOptional || arguments.ContainsKey(p.Name)))
                        .Where(m => arguments.Keys.All(argument => m.GetParameters().Any(p => string.Equals(p.Name, argument, StringComparison.OrdinalIgnoreCase))))
                        .FirstOrDefault()
                        ?? throw new InvalidOperationException($"No sink {name} takes the arguments {string.Join(", ", arguments.Keys)}.");
                    method.Invoke(null, method.GetParameters().Select((p, i) => i == 0 ? loggerConfiguration.WriteTo
                        : arguments.TryGetValue(p.Name, out var value) ? Convert(value, p.ParameterType)
                        : p.DefaultValue).ToArray());
                }
            }

            private static object Convert(string value, Type type)
            {
                type = Nullable.GetUnderlyingType(type) ?? type;
                return type.IsEnum ? Enum.Parse(type, value, true) : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
        }
    }
}
