/*
 * Builds AWS SDK EC2 request objects from model data: a launch request from an instance launch
 * configuration, and describe, start, stop, terminate, reboot, volume, password and status
 * requests from IDs.
 */
using System.Collections.Generic;
using Amazon.EC2.Model;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IAmazonRequestFactory
    {
        RunInstancesRequest CreateRunInstancesRequest(IInstanceLaunchConfig instanceConfiguration);
        /// <summary>
        /// nextToken carries the pagination token used to ask for the next page of a describe
        /// result.
        /// </summary>
        DescribeInstancesRequest CreateDescribeInstancesRequest(List<string> instanceIds, string nextToken);
        StartInstancesRequest CreateStartInstancesRequest(List<string> ids);
        /// <summary>
        /// force defaults to false, so callers get a normal stop unless they pass true.
        /// </summary>
        StopInstancesRequest CreateStopInstancesRequest(List<string> ids, bool force = false);
        TerminateInstancesRequest CreateTerminateInstancesRequest(List<string> ids);
        RebootInstancesRequest CreateRebootInstancesRequest(List<string> ids);
        DescribeVolumesRequest CreateDescribeVolumesRequest(List<string> volumeIds);
        GetPasswordDataRequest CreateGetPasswordDataRequest(string instanceId);
        DescribeInstanceStatusRequest CreateDescribeInstanceStatusRequest(List<string> instanceIds);
    }
}
