/*
 * Exposes an add-in version as a System.Version rather than the major and minor pair used by
 * IAddinVersion.
 */
namespace Amazon.Scvmm.Model.Interfaces.Updates
{
    using System;

    public interface IAddinVersionProvider
    {
        Version AddinVersion { get; }
    }
}
