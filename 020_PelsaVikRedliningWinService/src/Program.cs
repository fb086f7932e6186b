using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Xml.Linq;
using Common.Logging;
using Common.Logging.Configuration;
using log4net.Config;
using Topshelf;

namespace PelsaVik.Redlining.WinService
{
    public static class Program
    {
        public static int Main()
        {
            ConfigureLogging();
            return (int)HostFactory.Run(host => host.Service<RedliningService>());
        }

        /// <summary>
        /// Both logs as App.config sets them: log4net reads its own section; Common.Logging's netstandard build reads
        /// none, so its section is handed to it here; system.diagnostics names the trace listeners its adapter writes to.
        /// </summary>
        private static void ConfigureLogging()
        {
            TraceConfiguration.Register();
            XmlConfigurator.Configure(log4net.LogManager.GetRepository(Assembly.GetEntryAssembly()));

            var section = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).GetSection("common/logging");
            var adapter = XElement.Parse(section.SectionInformation.GetRawXml()).Element("factoryAdapter");
            var arguments = new NameValueCollection();
            foreach (var argument in adapter.Elements("arg"))
            {
                arguments[(string)argument.Attribute("key")] = (string)argument.Attribute("value");
            }
            LogManager.Configure(new LogConfiguration { FactoryAdapter = new FactoryAdapterConfiguration { Type = (string)adapter.Attribute("type"), Arguments = arguments } });
        }
    }
}
