/*
 * Models an EC2 subnet that carries only its identifier and the VPC it belongs to, and every other
 * ISubnet member throws NotSupportedException when used. The shared Classic instance pairs a
 * resource-defined identifier with Vpc.Classic for instances outside a virtual private cloud.
 */
using System;
using System.Collections.Generic;
using Amazon.EC2;
using Amazon.Scvmm.Model.Interfaces;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// Represents a group of instances with IP addresses in an address block.
    /// </summary>
    public class Subnet : ISubnet
    {
        /// <summary>
        /// Classic subnet
        /// </summary>
        public static readonly Subnet Classic = new Subnet(Properties.Resources.Subnet_Classic, Implementations.Vpc.Classic);

        /// <summary>
        /// Initializes a new instance of the <see cref="Subnet"/> class.
        /// </summary>
        /// <param name="subnetId">The subnet identifier.</param>
        /// <param name="vpc">The Vpc in which the subnet resides.</param>
        public Subnet(string subnetId, IVpc vpc)
        {
            // Only null is refused, so an empty identifier is accepted, unlike Vpc, which also
            // refuses an empty id. The vpc argument is not checked and may be null.
            if (subnetId == null)
            {
                throw new ArgumentNullException("subnetId");
            }

            this.SubnetId = subnetId;
            this.Vpc = vpc;
        }

        /// <inheritdoc />
        public string AvailabilityZone 
        {
            // Like the other unsupported members below, this getter throws on every read, so any
            // code that walks all properties of a subnet, such as a serializer, fails here.
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        public int AvailableIpAddressCount 
        {
            get
            {
                throw new NotSupportedException();
            }
            // The setters throw as well, so these values cannot be stored on this type at all.
            set
            {
                throw new NotSupportedException();
            }     
        }

        /// <inheritdoc />
        public string CidrBlock 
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
        public bool DefaultForAvailabilityZone 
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
        public bool MapPublicIpOnLaunch 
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
        public SubnetState State 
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
        public string SubnetId 
        { 
            // Set once in the constructor, and the private setter keeps the identifier fixed for
            // the life of the object.
            get; 
            private set;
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
            // Tags are not held either, and the getter throws instead of returning an empty
            // dictionary.
            get
            {
                throw new NotSupportedException();
            }
        }   
    }
}
