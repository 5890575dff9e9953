using System;
using System.Configuration;

namespace Amazon.Scvmm.Model.Implementations.Updates
{
    /// <summary>
    /// Ec2SccvmDistributionPoint is the root that both the version document name and the release
    /// file names are resolved against.
    /// </summary>
    internal class UpdateConstants
    {
        /// <summary>
        /// Contains a reference to the root location of the EC2 SCVMM update distribution point.
        /// </summary>
        public static readonly Uri Ec2SccvmDistributionPoint =
            new Uri(ConfigurationManager.AppSettings["UpdateDistributionPoint"] ?? "https://updates.example/");

        public const string Ec2ScvmmVersionsDocument = "ec2-scvmm-plugin-version-history.json";
    }
}
