/*
 * Groups one region's endpoint with its volume, network interface, instance and VPC operation
 * objects, and UnityInitialization registers one singleton per region name.
 */
namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IEC2Region
    {
        RegionEndpoint RegionEndpoint { get; }
        IEbsVolumeOperations EbsVolumeOperations { get; }
        INetworkInterfaceOperations NetworkInterfaceOperations { get; }
        IEC2InstanceOperations EC2InstanceOperations { get; }
        IVpcOperations VpcOperations { get; }
    }
}
