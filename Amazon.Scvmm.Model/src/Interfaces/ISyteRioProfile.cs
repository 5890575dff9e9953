/*
 * Exposes a profile name, and UnityInitialization picks the implementation from configuration.
 */
namespace Amazon.Scvmm.Model.Interfaces
{
    public interface ISyteRioProfile
    {
        string Name { get; }
    }
}
