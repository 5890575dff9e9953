/*
 * Reads version-resource fields from the file at the given path through FileVersionInfo and
 * exposes them as read-only properties. With a null path, nothing is read and every property stays
 * null.
 */
using System.Diagnostics;

namespace SybeTra.AppUpdater
{
    public class AssemblyInformations
    {
        public AssemblyInformations(string assemblyName)
        {
            if (assemblyName != null)
            {
                // Each line calls GetVersionInfo again, so the file's version resource is read six
                // times; a field missing from the resource comes back empty or null.
                FileVersion = FileVersionInfo.GetVersionInfo(assemblyName).FileVersion;
                ProductVersion = FileVersionInfo.GetVersionInfo(assemblyName).ProductVersion;
                ProductName = FileVersionInfo.GetVersionInfo(assemblyName).ProductName;
                CompanyName = FileVersionInfo.GetVersionInfo(assemblyName).CompanyName;
                LegalCopyright = FileVersionInfo.GetVersionInfo(assemblyName).LegalCopyright;
                FileDescription = FileVersionInfo.GetVersionInfo(assemblyName).FileDescription;
            }
        }

        public string FileVersion { get; private set; }
        public string ProductVersion { get; private set; }
        public string ProductName { get; private set; }
        public string CompanyName { get; private set; }
        public string LegalCopyright { get; private set; }
        public string FileDescription { get; private set; }
    }
}
