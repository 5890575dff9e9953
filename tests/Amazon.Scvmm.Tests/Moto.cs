using System;
using System.IO;
using System.Linq;
using System.Text;
using Amazon;
using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.Runtime;
using Amazon.Scvmm.Model;
using Amazon.Scvmm.Model.Implementations;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Microsoft.SystemCenter.VirtualMachineManager.UIAddIns;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Amazon.Scvmm.Tests
{
    /// <summary>
    /// moto_server on 127.0.0.1:5000 (started by .ci/servers) as EC2 and IAM: the SDK's endpoint file
    /// points every region there, and the container is built as the add-in's Initialization builds it.
    /// </summary>
    public static class Moto
    {
        public const string Url = "http://127.0.0.1:5000";

        static Moto()
        {
            // Set before the SDK reads its regions, which it does once.
            var xml = new StringBuilder("<XML><Regions>");
            foreach (var region in new[] { "us-east-1", "us-west-1", "us-west-2", "ap-northeast-1", "ap-southeast-1", "ap-southeast-2", "sa-east-1", "eu-west-1", "eu-central-1", "cn-north-1", "us-gov-west-1" })
            {
                xml.Append("<Region><Name>" + region + "</Name>");
                foreach (var service in new[] { "ec2", "iam" })
                    xml.Append("<Endpoint><ServiceName>" + service + "</ServiceName><Http>true</Http><Https>false</Https><Hostname>127.0.0.1:5000</Hostname></Endpoint>");
                xml.Append("</Region>");
            }
            string file = Path.Combine(Path.GetTempPath(), "steed-moto-endpoints.xml");
            File.WriteAllText(file, xml.Append("</Regions></XML>").ToString());
            AWSConfigs.EndpointDefinition = file;
            AWSConfigs.AWSRegion = "us-east-1";

            Container = new UnityContainer().AddNewExtension<BuildTracking>().AddNewExtension<LogCreation>();
            Container.RegisterType<ILogger>();
            UnityInitialization.Initialize(Container);
            // The SDK's credential store needs Windows DPAPI: the tests hand the keys in directly.
            Container.RegisterInstance<IAwsCredentialsManager>(new Credentials());
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(Container));
            // What the console hands the add-in: the user, whose name is the SDK profile's.
            Container.Resolve<AddInProfile>().UpdateWith(new UserDetails("tester"));
        }

        public static IUnityContainer Container { get; private set; }

        public static IAmazonEC2 Client()
        {
            return new AmazonEC2Client(new BasicAWSCredentials("testing", "testing"), new AmazonEC2Config { ServiceURL = Url });
        }

        /// <summary>Launches an instance of a Linux or a Windows image of moto's.</summary>
        public static string Launch(bool windows)
        {
            var images = Client().DescribeImages(new DescribeImagesRequest()).Images;
            var image = images.First(i => (i.Platform == "windows") == windows);
            var request = new RunInstancesRequest { ImageId = image.ImageId, MinCount = 1, MaxCount = 1, InstanceType = InstanceType.T2Micro, KeyName = "steed-key" };
            return Client().RunInstances(request).Reservation.Instances.Single().InstanceId;
        }

        private class Credentials : IAwsCredentialsManager
        {
            public AWSCredentials GetCredentials()
            {
                return new BasicAWSCredentials("testing", "testing");
            }
        }
    }
}
