using System.IO;
using System.Reflection;

namespace PelsaVik.Desktop.JsonEditor
{
    /// <summary>
    /// Opens files embedded in an assembly under a folder, named "&lt;assembly name&gt;.&lt;folder with dots&gt;.&lt;file&gt;".
    /// </summary>
    public sealed class EmbeddedResourceLoader
    {
        private readonly Assembly _assembly;
        private readonly string _prefix;

        private EmbeddedResourceLoader(Assembly assembly, string folder)
        {
            _assembly = assembly;
            _prefix = assembly.GetName().Name + "." + folder.Replace('/', '.').Replace('\\', '.').Trim('.') + ".";
        }

        /// <summary>
        /// A loader for the folder (e.g. "Website/Result") in the assembly that holds T.
        /// </summary>
        public static EmbeddedResourceLoader For<T>(string folder) => new EmbeddedResourceLoader(typeof(T).Assembly, folder);

        /// <summary>
        /// The caller disposes the stream. Throws FileNotFoundException when no such file is embedded.
        /// </summary>
        public Stream LoadEmbeddedStream(string name)
        {
            return _assembly.GetManifestResourceStream(_prefix + name)
                   ?? throw new FileNotFoundException($"No embedded resource {_prefix + name} in {_assembly.GetName().Name}");
        }
    }
}
