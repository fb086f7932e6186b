using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using System.Collections.Generic;
using PelsaVik.Desktop.Common.Extensions;

namespace PelsaVik.Desktop.Common.DeepLinking
{
    /// <summary>
    /// Keeps the custom link scheme under the current user's classes pointing at the newest
    /// installed app folder.
    /// </summary>
    public static class UriSchemeRegister
    {
        private static string _schemeName;
        private static string _uriRegistrationKey;
        private static string _commandRegistrationKey;
        /// <summary>
        /// Checks whether the "URI scheme" app has been registered and updates the registry if it has not.
        /// The Uri scheme's name is provided on argument to the application.
        /// This function is meant to be called in the main() function to guarantee it will run on every launch.
        /// Uri scheme registration in the Windows local user registry gets lost when the app is updated via Squirrel.
        /// </summary>
        /// <param name="schemeName"></param>
        /// Registry directory information - Current user directory rather than Local machine
        /// <remarks>
        /// https://learn.microsoft.com/en-us/dotnet/api/microsoft.win32.registry.classesroot?view=net-7.0 
        /// Recommendation: Instead of accessing this key, use the GetValue method to access HKEY_LOCAL_MACHINE\SOFTWARE\Classes.
        /// Doing so allows the system to merge information from HKEY_CURRENT_USER\Software\Classes with the
        /// information from HKEY_LOCAL_MACHINE\SOFTWARE\Classes and present in one single coherent view.
        /// </remarks>
        public static void CheckAndUpdateRegistry(string schemeName)
        {
            _schemeName = schemeName;
            _uriRegistrationKey = @"Software\Classes\" + _schemeName;
            _commandRegistrationKey = _uriRegistrationKey + @"\shell\open\command";

            // Under .NET the entry assembly is a .dll beside an .exe launcher; the registry must
            // point at the .exe.
            var exeLocation = Assembly.GetEntryAssembly()?.Location ?? string.Empty;

            if (exeLocation.EndsWith(".dll"))
            {
                var exeFileName = Path.ChangeExtension(exeLocation, ".exe");
                if (File.Exists(exeFileName))
                {
                    exeLocation = exeFileName;
                }
            }

            // update exe path to latest version
            var exePath = GetUpdatedExePath(exeLocation) ?? exeLocation;

            var registeredExe = CurrentlyRegisteredExe();

            // Substring match because the stored value is the quoted exe path followed by "%1".
            if (registeredExe == null || !registeredExe.Contains(exePath))
            {
                RegisterUriScheme(exePath);
            }
        }

        private static string CurrentlyRegisteredExe()
        {
            using RegistryKey commandKey = Registry.CurrentUser.OpenSubKey(_commandRegistrationKey);
            // Reads the default value of the command key; null when the key does not exist.
            return commandKey?.GetValue(null).ToString();
        }

        /// <summary>
        /// Register the Uri scheme under HKEY_CURRENT_USER\Software\Classes so by default it is a URI to HKEY_LOCAL_MACHINE\SOFTWARE\Classes
        /// </summary>
        /// <param name="exePath"></param>
        /// <returns></returns>
        private static void RegisterUriScheme(string exePath)
        {
            WriteRequiredRegistryKeys(exePath);

            // Verify that keys were created 
            var registeredExe = CurrentlyRegisteredExe();
            if (registeredExe != null && registeredExe.Contains(exePath))
            {
                ErrorHandlingExtensions.DefaultLogger.Debug("Registry keys were successfully written.");
            }
            else
            {
                ErrorHandlingExtensions.DefaultLogger.Debug("Registry key writing failed.");
            }
        }

        private static void WriteRequiredRegistryKeys(string exePath)
        {
            // Register App for URI Scheme 
            using RegistryKey uriRegistrationKey = Registry.CurrentUser.CreateSubKey(_uriRegistrationKey);
            if (uriRegistrationKey == null)
            {
                Trace.WriteLine("Key " + _uriRegistrationKey + " could not be created");
                return;
            }
            else
            {
                uriRegistrationKey.SetValue(null, "URL:" + _schemeName + " protocol", RegistryValueKind.String);
                // An empty "URL Protocol" value is what marks the key as a URL scheme for the
                // Windows shell.
                uriRegistrationKey.SetValue("URL Protocol", "", RegistryValueKind.String);
                uriRegistrationKey.SetValue("DefaultIcon", exePath + ",1");
            }

            // Register path to exe along with command line arg
            using RegistryKey commandRegistrationKey = Registry.CurrentUser.CreateSubKey(_commandRegistrationKey);
            if (commandRegistrationKey == null)
            {
                Trace.WriteLine("Key " + _commandRegistrationKey + " could not be created");
            }
            else
            {
                // Quotes allow spaces in the path and in the link; the link then arrives as the
                // second startup argument.
                var commandLineArg = "\"" + exePath + "\" \"%1\"";
                commandRegistrationKey.SetValue(null, commandLineArg, RegistryValueKind.String);
            }
        }

        private static string GetUpdatedExePath(string exeLocation)
        {
            // Looks two levels up from the exe, where sibling "app-<version>" folders are expected
            // to live.
            string[] dirContents = Directory.GetDirectories(Path.GetDirectoryName(Path.GetDirectoryName(exeLocation)));
            var appVersion = GetMostRecentVersionNumber(dirContents);
            if (appVersion == null)
            {
                return null;
            }

            foreach (var folder in dirContents)
            {
                // Contains, not equality: the folder found is the full path returned as the newest
                // version.
                if (folder.Contains(appVersion))
                {
                    return Path.Combine(folder, Path.GetFileName(exeLocation));
                }
            }

            return null;
        }

        private static string GetMostRecentVersionNumber(string[] dirContents)
        {
            var versions = new SortedList<Version, string>();

            foreach (var folder in dirContents)
            {
                // A single unparsable version folder aborts the search, and the current exe path
                // is used instead.
                if (folder.Contains("app-"))
                {
                    var version = GetVersion(folder);
                    if (version == null)
                    {
                        return null;
                    }

                    if (!versions.ContainsKey(version))
                    {
                        versions.Add(version, folder);
                    }
                }
            }

            if (versions.Count == 0)
            {
                return null;
            }

            // SortedList orders by Version, so the last entry is the highest, e.g. 1.10.0 beats
            // 1.9.0.
            var value = versions.Last();
            return value.Value;
        }

        private static Version GetVersion(string folder)
        {
            var folderName = Path.GetFileName(folder);
            if (folderName == null)
            {
                return null;
            }

            // drop the "app-" prefix
            var versionText = folderName.Substring(4, folderName.Length - 4);
            string version = null;
            int afterVersionStart = versionText.Length;
            var found = false;

            for (var i = 0; i < versionText.Length; i++)
            {
                var isNumber = char.GetNumericValue(versionText[i]) >= 0;
                var isPeriod = versionText[i].ToString() == ".";
                if (!isNumber && !isPeriod)
                {
                    // Finds where the leading digits and dots end, e.g. "1.2.3-beta4" stops at the
                    // dash.
                    afterVersionStart = i;
                    if (i >= versionText.Length - 1)
                    {
                        break;
                    }

                    found = true;
                    break;
                }
            }

            // separate out the version number
            version = versionText.Substring(0, afterVersionStart);
            var vSplit = version.Split("."[0]);
            // A suffix is folded into a fourth part only for fewer than four parts: "1.2.3-beta4"
            // becomes version 1.2.3.4.
            if (vSplit.Length < 4 && found)
            {
                // get rest of string after version number
                var afterVersion = versionText.Substring(afterVersionStart, versionText.Length - afterVersionStart);

                var verNumStart = -1;
                for (var x = 0; x < afterVersion.Length; x++)
                {
                    var isNumber = char.GetNumericValue(afterVersion[x]) >= 0;
                    if (isNumber)
                    {
                        verNumStart = x;
                        break;
                    }
                }

                if (verNumStart >= 0)
                {
                    var verPadding = afterVersion.Substring(verNumStart, afterVersion.Length - verNumStart);
                    version = version + "." + verPadding;
                }
            }

            // Throws on text Version cannot parse; the caller does not catch it.
            return new Version(version);
        }
    }
}
