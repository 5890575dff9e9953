using System;

namespace SybeTra.License
{
    /// <summary>
    /// The licence store: trial days used, the last launch day (UTC) and the signature of the key
    /// that the licence service returned. Manager keeps it encrypted in Settings.Information.
    /// </summary>
    public class LicenseInformation
    {
        public DateTime LastLaunchDate { get; set; }

        public int TrialDayUsed { get; set; }

        public string LicenseHash { get; set; }
    }
}
