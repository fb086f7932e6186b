/*
 * Decides whether to update. With no configured version, any available release counts. With a
 * configured version, only releases left after ConfiguredUpdateFactory's filtering count, and a
 * null filter result means no update.
 */
using Squirrel;
using System;
using System.Linq;

namespace PelsaVik.Desktop.Update
{
    public static class UpdateVerification
    {
        public static bool ShouldUpdateApp(UpdateInfo allAvailableUpdates, UpdateInfo updatesAvailableUpToConfiguredVersion, Version configuredVersion)
        {
            if (configuredVersion == null)
            {
                return allAvailableUpdates.ReleasesToApply.Any();
            }

            if (updatesAvailableUpToConfiguredVersion == null)
            {
                return false;
            }

            return updatesAvailableUpToConfiguredVersion.ReleasesToApply.Any();
        }
    }
}
