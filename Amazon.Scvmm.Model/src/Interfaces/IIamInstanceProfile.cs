/*
 * Describes an IAM instance profile by ARN, ID, name, path, creation time and roles, as exposed
 * through IEC2Instance.IamInstanceProfile.
 */
using System;
using System.Collections.Generic;
using Amazon.IdentityManagement.Model;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IIamInstanceProfile
    {
        string Arn { get; }
        string InstanceProfileId { get; }
        DateTimeOffset CreationTime { get; }
        string InstanceProfileName { get; }
        string Path { get; }
        IEnumerable<Role> Roles { get; }
    }
}
