/*
 * Models an EC2 VPC by its identifier alone, and every other IVpc member, getters and setters
 * alike, throws NotSupportedException. The static Classic instance represents instances that live
 * outside any virtual private cloud, and it is the VPC that Subnet.Classic refers to.
 */
using System;
using System.Collections.Generic;
using Amazon.EC2;
using Amazon.Scvmm.Model.Interfaces;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// Represents a virtual private cloud
    /// </summary>
    /// <seealso cref="Amazon.Scvmm.Model.Interfaces.IVpc" />
    public class Vpc : IVpc
    {
        /// <summary>
        /// quasi-VPC for instances not resident in a virtual private cloud.
        /// </summary>
        public static readonly Vpc Classic = new Vpc(Properties.Resources.Vpc_Classic);

        /// <summary>
        /// Initializes a new instance of the <see cref="Vpc"/> class.
        /// </summary>
        /// <param name="vpcId">The VPC identifier.</param>
        /// <exception cref="System.ArgumentNullException">vpcId is null or empty.</exception>
        public Vpc(string vpcId)
        {
            // Both null and empty are rejected with ArgumentNullException, so VpcId is never null
            // or empty, though a whitespace-only id such as " " still passes.
            if (string.IsNullOrEmpty(vpcId))
            {
                throw new ArgumentNullException("vpcId");
            }

            // The identifier is the only state held, and the private setter keeps it fixed after
            // construction.
            this.VpcId = vpcId;
        }

        /// <inheritdoc />
        public string VpcId
        {
            get; private set;
        }

        /// <inheritdoc />
        public string CidrBlock
        {
            // The CIDR block, tenancy, state and other network details are not carried, and
            // reading or writing them throws, so code must not touch them on a Vpc built from an
            // id.
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        public string DhcpOptionsId
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        public Tenancy InstanceTenancy
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        public bool IsDefault
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        public VpcState State
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        public IDictionary<string, string> Tags
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        public IEnumerable<ISubnet> Subnets
        {
            // Subnets and security groups are not tracked from the VPC side: a Subnet or
            // SecurityGroup holds a reference to its Vpc, but this collection throws on both read
            // and write.
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        public IEnumerable<ISecurityGroup> SecurityGroups
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }    
    }
}
