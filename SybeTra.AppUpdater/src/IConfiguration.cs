/*
 * Updater state: installed version, last check time, a first-run flag, a version to skip and
 * whether automatic checks are on. It reads these through properties and changes them through
 * setters, with separate load and save operations.
 */
using System;

namespace SybeTra.AppUpdater
{
    public interface IConfiguration
    {
        string ApplicationName { get; }
        string InstalledVersion { get; }
        DateTime LastCheckTime { get; }
        bool DidRunOnce { get; }
        string SkipThisVersion { get; }
        bool CheckForUpdate { get; }

        void SetCheckForUpdate(bool checkForUpdate);

        void SetLastCheckTime();

        void SetVersionToSkip(string versionToSkip);

        void SetDidRunOnce(bool didRunOnce);

        bool LoadValues();

        bool SaveValues();
    }
}
