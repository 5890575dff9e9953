/*
 * Groups one current add-in version with a sequence of previous versions.
 */
namespace Amazon.Scvmm.Model.Interfaces.Updates
{
    using System.Collections.Generic;

    public interface IAddinVersions
    {
        IAddinVersion CurrentVersion { get; }
        IEnumerable<IAddinVersion> PreviousVersions { get; }
    }
}
