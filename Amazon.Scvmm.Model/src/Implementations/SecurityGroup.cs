using System;
using System.Collections.Generic;
using Amazon.EC2.Model;
using Amazon.Scvmm.Model.Interfaces;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// Represents the security group resource in EC2.
    /// </summary>
    public class SecurityGroup : ISecurityGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityGroup"/> class.
        /// </summary>
        /// <param name="identifier">The <see cref="GroupIdentifier"/> corresponding to 
        /// the created <see cref="SecurityGroup"/>.</param>
        /// <param name="vpc">The Vpc in which the security group resides.</param>
        public SecurityGroup(GroupIdentifier identifier, IVpc vpc)
        {
            // A null vpc is accepted and stored as is.
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }

            // Only the name and identifier are copied from the SDK object. Every other member of
            // this type throws NotSupportedException.
            this.GroupName = identifier.GroupName;
            this.GroupId = identifier.GroupId;
            this.Vpc = vpc;
        }

        /// <inheritdoc />
        public string Description
        {
            get
            {
                // This is a lightweight reference type. Any code that reads or writes these
                // members fails at run time instead of getting an empty value.
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        public string GroupId
        {
            get;
            private set;
        }

        /// <inheritdoc />
        public string GroupName
        {
            get;
            // This is the only member that can be changed after construction. GroupId and Vpc are
            // fixed by the constructor.
            set;
        }

        /// <inheritdoc />
        public IEnumerable<IIpPermission> IpPermissionsIngress
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        public IEnumerable<IIpPermission> IpPermissionsEgress
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        public string OwnerId
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        public IVpc Vpc
        {
            get;
            private set;
        }

        /// <inheritdoc />
        public IDictionary<string, string> Tags
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
