using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Reflection;

using PelsaVik.ArcFMSolutionCenter.Properties;
using PelsaVik.Desktop.Common.Interfaces;

namespace PelsaVik.ArcFMSolutionCenter.Services
{
    [Export(typeof (IProductInformation))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ProductInformation : IProductInformation
    {
        private const string ProductName = "ArcFM Solution Center";

        [ImportingConstructor]
        public ProductInformation()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            ApplicationName = GetApplicationName(assembly);
            Version = GetVersion(assembly);
            CopyrightInformation = string.Format(CultureInfo.CurrentUICulture, Resources.Copyright_Information,
                GetCopyrightInfo(assembly));
            // No subtitle is shown, and because the setter is private it stays empty.
            SubTitle = string.Empty;
        }

        /// <inheritdoc />
        public string ApplicationName { get; private set; }

        /// <inheritdoc />
        public string SubTitle { get; private set; }

        /// <inheritdoc />
        public string Version { get; private set; }

        /// <inheritdoc />
        public string CopyrightInformation { get; private set; }

        /// <summary>
        /// Uses AssemblyProductAttribute.Product, or the ProductName constant when the attribute is
        /// absent.
        /// </summary>
        private static string GetApplicationName(Assembly entryAssembly)
        {
            return (Attribute.GetCustomAttribute(entryAssembly ?? Assembly.GetEntryAssembly(),
                typeof(AssemblyProductAttribute)) as AssemblyProductAttribute)?.Product ?? ProductName;
        }

        private static string GetCopyrightInfo(Assembly entryAssembly)
        {
            return (Attribute.GetCustomAttribute(entryAssembly ?? Assembly.GetEntryAssembly(),
                typeof(AssemblyCopyrightAttribute)) as AssemblyCopyrightAttribute)?.Copyright ??
                   "Copyright © 2002-2021 Zallanex Electric Smart Grid Solutions";
        }

        private static string GetVersion(Assembly entryAssembly)
        {
            AssemblyName assemblyName = (entryAssembly ?? Assembly.GetEntryAssembly()).GetName();
            return string.Format(CultureInfo.CurrentUICulture, Resources.AboutProductViewModel_Version,
                $"{assemblyName.Version.Major}.{assemblyName.Version.Minor}");
        }
    }
}
