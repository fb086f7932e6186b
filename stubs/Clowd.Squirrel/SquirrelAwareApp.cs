// Stand-in for Clowd.Squirrel's SquirrelAwareApp, IAppTools and ShortcutLocation. Dispatching the installer's
// command-line events is done for real; the shortcut and app-model-id work belongs to the Windows installer
// host and is a plain stand-in here (it does nothing).
using System;
using System.Linq;

namespace Squirrel
{
    [Flags]
    public enum ShortcutLocation
    {
        StartMenu = 1,
        Desktop = 2
    }

    public interface IAppTools
    {
        void CreateShortcutForThisExe(ShortcutLocation location);

        void RemoveShortcutForThisExe(ShortcutLocation location);

        void SetProcessAppUserModelId();
    }

    public static class SquirrelAwareApp
    {
        /// <summary>
        /// The installer starts the app with "--squirrel-install|updated|obsolete|uninstall &lt;version&gt;";
        /// the matching handler runs with that version. Any other start is a normal run (isFirstRun with "--squirrel-firstrun").
        /// </summary>
        public static void HandleEvents(
            Action<SemanticVersion, IAppTools> onInitialInstall = null,
            Action<SemanticVersion, IAppTools> onAppUpdate = null,
            Action<SemanticVersion, IAppTools> onAppObsoleted = null,
            Action<SemanticVersion, IAppTools> onAppUninstall = null,
            Action<SemanticVersion, IAppTools, bool> onEveryRun = null)
        {
            var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            var tools = new AppTools();
            var version = args.Length > 1 ? SemanticVersion.Parse(args[1]) : null;
            switch (args.FirstOrDefault())
            {
                case "--squirrel-install": onInitialInstall?.Invoke(version, tools); break;
                case "--squirrel-updated": onAppUpdate?.Invoke(version, tools); break;
                case "--squirrel-obsolete": onAppObsoleted?.Invoke(version, tools); break;
                case "--squirrel-uninstall": onAppUninstall?.Invoke(version, tools); break;
                default:
                    using (var manager = new UpdateManager(null))
                    {
                        onEveryRun?.Invoke(manager.CurrentlyInstalledVersion(), tools, args.Contains("--squirrel-firstrun"));
                    }
                    break;
            }
        }

        private sealed class AppTools : IAppTools
        {
            public void CreateShortcutForThisExe(ShortcutLocation location) { }

            public void RemoveShortcutForThisExe(ShortcutLocation location) { }

            public void SetProcessAppUserModelId() { }
        }
    }
}
