/*
 * Bundles one region endpoint with the operation objects for EC2 instances, EBS volumes, network
 * interfaces and VPCs, so callers reach all of them through a single IEC2Region. The constructor
 * rejects any null argument before storing anything, so a constructed region always holds all
 * five. The stored values do not change afterwards, because the fields are readonly and
 * RegionEndpoint is assigned only in the constructor.
 */
using System;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Logging;

namespace Amazon.Scvmm.Model.Implementations
{
    public class EC2Region : IEC2Region
    {
        private readonly ILogger _log;

        private readonly IVpcOperations _vpcOperations;
        private readonly INetworkInterfaceOperations _networkInterfaceOperations;
        private readonly IEbsVolumeOperations _ebsVolumeOperations;
        private readonly IEC2InstanceOperations _instanceOperations;

        public EC2Region(ILogger log, RegionEndpoint regionEndpoint, IEC2InstanceOperations instanceOperations,
            IEbsVolumeOperations ebsVolumeOperations, INetworkInterfaceOperations networkInterfaceOperations,
            IVpcOperations vpcOperations)
        {
            // Checks run in parameter order, so when several arguments are null the
            // ArgumentNullException names the earliest one, for example "log" before
            // "vpcOperations".
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            if (regionEndpoint == null)
            {
                throw new ArgumentNullException("regionEndpoint");
            }
            if (instanceOperations == null)
            {
                throw new ArgumentNullException("instanceOperations");
            }
            if (ebsVolumeOperations == null)
            {
                throw new ArgumentNullException("ebsVolumeOperations");
            }
            if (networkInterfaceOperations == null)
            {
                throw new ArgumentNullException("networkInterfaceOperations");
            }
            if (vpcOperations == null)
            {
                throw new ArgumentNullException("vpcOperations");
            }

            _log = log;

            RegionEndpoint = regionEndpoint;
            _instanceOperations = instanceOperations;
            _ebsVolumeOperations = ebsVolumeOperations;
            _networkInterfaceOperations = networkInterfaceOperations;
            _vpcOperations = vpcOperations;
        }

        /// <summary>
        /// The private setter is used only by the constructor, so after construction this stays the
        /// endpoint that was passed in.
        /// </summary>
        public RegionEndpoint RegionEndpoint { get; private set; }

        /// <summary>
        /// Returns the injected instance itself rather than a copy, so every caller works with the
        /// same shared object.
        /// </summary>
        public IEbsVolumeOperations EbsVolumeOperations
        {
            get { return _ebsVolumeOperations; }
        }

        public INetworkInterfaceOperations NetworkInterfaceOperations
        {
            get { return _networkInterfaceOperations; }
        }

        public IEC2InstanceOperations EC2InstanceOperations
        {
            get { return _instanceOperations; }
        }

        public IVpcOperations VpcOperations
        {
            get { return _vpcOperations; }
        }
    }
}
