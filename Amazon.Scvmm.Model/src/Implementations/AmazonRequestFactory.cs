/*
 * Builds EC2 request objects for instance launch, lookup, start, stop, reboot and terminate, and
 * for volume listing, instance status and Windows password retrieval. Each method copies its
 * arguments onto a new SDK request and makes no service call. For most id-list methods, a null
 * list leaves the request's own InstanceIds or VolumeIds untouched, whereas
 * CreateDescribeInstanceStatusRequest substitutes an empty list.
 */
using System.Collections.Generic;
using Amazon.EC2.Model;
using Amazon.Scvmm.Model.Interfaces;

namespace Amazon.Scvmm.Model.Implementations
{
    public class AmazonRequestFactory : IAmazonRequestFactory
    {
        /// <summary>
        /// EC2 launches between MinCount and MaxCount instances and fails the call if it cannot
        /// supply at least MinCount.
        /// </summary>
        public Amazon.EC2.Model.RunInstancesRequest CreateRunInstancesRequest(IInstanceLaunchConfig instanceConfiguration)
        {
            // The template instance gives the image, type and key pair; UserData is passed as given.
            return new RunInstancesRequest
            {
                ImageId = instanceConfiguration.InstanceConfig.ImageId,
                InstanceType = instanceConfiguration.InstanceConfig.InstanceType,
                KeyName = instanceConfiguration.InstanceConfig.KeyName,
                MinCount = instanceConfiguration.MinLaunchCount,
                MaxCount = instanceConfiguration.MaxLaunchCount,
                UserData = instanceConfiguration.UserData
            };
        }

        /// <summary>
        /// The list is assigned by reference, not copied. Passing the NextToken from a previous
        /// response fetches the next page; null requests the first page.
        /// </summary>
        public Amazon.EC2.Model.DescribeInstancesRequest CreateDescribeInstancesRequest(List<string> ids, string nextToken)
        {
            var describeInstancesRequest = new DescribeInstancesRequest();
            if (ids != null)
            {
                describeInstancesRequest.InstanceIds = ids;
            }

            describeInstancesRequest.NextToken = nextToken;

            return describeInstancesRequest;
        }

        public Amazon.EC2.Model.StartInstancesRequest CreateStartInstancesRequest(List<string> ids)
        {
            var startInstancesRequest = new StartInstancesRequest();
            if (ids != null)
            {
                startInstancesRequest.InstanceIds = ids;
            }
            return startInstancesRequest;
        }

        /// <summary>
        /// Force defaults to false, giving a normal stop; true requests a forced stop without
        /// waiting for the operating system to shut down.
        /// </summary>
        public Amazon.EC2.Model.StopInstancesRequest CreateStopInstancesRequest(List<string> ids, bool force = false)
        {
            var stopInstancesRequest = new StopInstancesRequest();
            if (ids != null)
            {
                stopInstancesRequest.InstanceIds = ids;
            }

            stopInstancesRequest.Force = force;

            return stopInstancesRequest;
        }

        public Amazon.EC2.Model.TerminateInstancesRequest CreateTerminateInstancesRequest(List<string> ids)
        {
            var terminateInstancesRequest = new TerminateInstancesRequest();
            if (ids != null)
            {
                terminateInstancesRequest.InstanceIds = ids;
            }

            return terminateInstancesRequest;
        }

        public Amazon.EC2.Model.RebootInstancesRequest CreateRebootInstancesRequest(List<string> ids)
        {
            var rebootInstancesRequest  = new RebootInstancesRequest();
            if (ids != null)
            {
                rebootInstancesRequest.InstanceIds = ids;
            }

            return rebootInstancesRequest;
        }

        public Amazon.EC2.Model.DescribeVolumesRequest CreateDescribeVolumesRequest(List<string> volumeIds)
        {
            var request = new DescribeVolumesRequest();
            if (volumeIds != null)
            {
                request.VolumeIds = volumeIds;
            }

            return request;
        }

        /// <summary>
        /// The instance id is copied as given, with no null check.
        /// </summary>
        public Amazon.EC2.Model.GetPasswordDataRequest CreateGetPasswordDataRequest(string instanceId)
        {
            return new GetPasswordDataRequest
            {
                InstanceId = instanceId
            };
        }

        /// <summary>
        /// IncludeAllInstances makes EC2 report status for instances in any state, not only running
        /// ones.
        /// </summary>
        public Amazon.EC2.Model.DescribeInstanceStatusRequest CreateDescribeInstanceStatusRequest(List<string> instanceIds)
        {
            return new DescribeInstanceStatusRequest
            {
                IncludeAllInstances = true,
                InstanceIds = instanceIds ?? new List<string>()
            };
        }
    }
}
