/*
 * Input to CreateRunInstancesRequest: an instance template, minimum and maximum launch counts, and
 * user data.
 */
namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IInstanceLaunchConfig
    {
        IEC2Instance InstanceConfig { get; }

        int MinLaunchCount { get; }
        int MaxLaunchCount { get; }
        string UserData { get; }
    }
}
