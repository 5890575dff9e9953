/*
 * Fetches IAM instance profiles, all of them or one by ID, and exposes an event carrying profiles
 * on creation; EC2InstanceOperations receives this through its registered constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Amazon.IdentityManagement.Model;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IIamPermissions
    {
        Task<IEnumerable<IIamInstanceProfile>> GetInstanceProfilesAsync(CancellationToken token);
        Task<IIamInstanceProfile> GetInstanceProfileAsync(string profileId, CancellationToken token);
        event EventHandler<IEnumerable<IIamInstanceProfile>> OnCreateInstanceProfile;
    }
}
