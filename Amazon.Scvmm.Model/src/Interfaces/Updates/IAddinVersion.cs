/*
 * Describes one released add-in version by major and minor number, file name, description and
 * release date.
 */
namespace Amazon.Scvmm.Model.Interfaces.Updates
{
    using System;

    public interface IAddinVersion
    {
        int MajorVersion { get; }
        int MinorVersion { get; }
        string FileName { get; }
        string Description { get; }
        DateTimeOffset ReleaseDate { get; }
    }
}
