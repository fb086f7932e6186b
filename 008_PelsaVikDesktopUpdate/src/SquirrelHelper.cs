using System.IO;
using System.Reflection;
using Squirrel;

namespace PelsaVik.Desktop.Update
{
    /// <summary>
    /// A class to provide easier access to squirrel provided functionality.
    /// This pattern was taken from squirrel example.
    /// </summary>
    public class SquirrelHelper
    {
        /// <summary>
        /// True when Update.exe exists one folder above the entry assembly, which is the Squirrel
        /// install layout; otherwise false.
        /// </summary>
        public static bool IsSquirrelInstalledApplication()
        {
            string folderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "..", "Update.exe");

            return File.Exists(folderPath);
        }
    }
}
