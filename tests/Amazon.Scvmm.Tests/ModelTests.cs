using System;
using System.Linq;
using System.Threading;
using Amazon.EC2.Model;
using Amazon.Scvmm.Model.Implementations.Notifications;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Exceptions;
using Microsoft.Practices.Unity;
using Xunit;

namespace Amazon.Scvmm.Tests
{
    public class ModelTests
    {
        private static IEC2InstanceOperations Operations()
        {
            return Moto.Container.Resolve<IEC2Region>("us-east-1").EC2InstanceOperations;
        }

        private static IEC2Instance Find(string id)
        {
            return Operations().GetEC2InstanceAsync(id, CancellationToken.None).Result;
        }

        [Fact]
        public void RegionsAreListed()
        {
            var regions = Moto.Container.Resolve<IAwsRegions>().GetAllAwsRegionsAsync().Result.ToList();
            Assert.Contains(regions, r => r.SystemName == "us-east-1");
            Assert.Contains(regions, r => r.SystemName == "eu-west-1");
        }

        [Fact]
        public void InstancesAreListedWithDetailsAndVolumes()
        {
            string id = Moto.Launch(false);
            Moto.Client().CreateTags(new CreateTagsRequest { Resources = { id }, Tags = { new Tag("Name", "web") } });
            IEC2Instance instance = Find(id);
            Assert.Equal("web", instance.Tags["Name"]);
            Assert.Equal("steed-key", instance.KeyName);
            Assert.Equal("running", instance.State.Name.Value);
            Assert.NotEmpty(instance.Volumes);
            Assert.All(instance.Volumes, v => Assert.Contains(v.Attachments, a => a.Instance.InstanceId == id));
        }

        [Fact]
        public void AVolumeDeletedFromTheAccountLeavesTheFullList()
        {
            var volumes = Moto.Container.Resolve<IEC2Region>("us-east-1").EbsVolumeOperations;
            string id = Moto.Client().CreateVolume(new CreateVolumeRequest("us-east-1a", 1)).Volume.VolumeId;
            Assert.Contains(volumes.GetEbsVolumesAsync(CancellationToken.None).Result, v => v.VolumeId == id);
            Moto.Client().DeleteVolume(new DeleteVolumeRequest(id));
            Assert.DoesNotContain(volumes.GetEbsVolumesAsync(CancellationToken.None).Result, v => v.VolumeId == id);
        }

        [Fact]
        public void ActionsChangeTheStateAndStatusRefreshFollows()
        {
            string id = Moto.Launch(false);
            var operations = Operations();
            IEC2Instance instance = Find(id);
            Assert.False(operations.CanStart(new[] { id }));
            Assert.True(operations.CanStop(new[] { id }));

            operations.StopEC2InstancesAsync(new[] { id }, CancellationToken.None).Wait();
            operations.UpdateInstanceStatusAsync(new[] { id }.ToList()).Wait();
            Assert.Equal("stopped", instance.State.Name.Value);
            Assert.True(operations.CanStart(new[] { id }));

            operations.StartEC2InstancesAsync(new[] { id }, CancellationToken.None).Wait();
            operations.RebootEC2InstancesAsync(new[] { id }, CancellationToken.None).Wait();
            operations.UpdateInstanceStatusAsync(new[] { id }.ToList()).Wait();
            Assert.Equal("running", instance.State.Name.Value);

            operations.TerminateEC2InstancesAsync(new[] { id }, CancellationToken.None).Wait();
            operations.UpdateInstanceStatusAsync(new[] { id }.ToList()).Wait();
            Assert.Equal("terminated", instance.State.Name.Value);
            Assert.False(operations.CanTerminate(new[] { id }));
        }

        [Fact]
        public void AnErrorBecomesAnErrorNotification()
        {
            var repository = Moto.Container.Resolve<INotificationRepository>();
            int before = repository.Notifications.Count();
            Assert.ThrowsAny<Exception>(() => Operations().StopEC2InstancesAsync(new[] { "i-00000000deadbeef0" }, CancellationToken.None).Wait());
            var notification = repository.Notifications.Skip(before).OfType<ErrorNotification>().Single();
            Assert.Contains("stopping", notification.Title);
        }

        [Fact]
        public void WindowsPasswordNeedsAWindowsInstanceAndItsKey()
        {
            string linux = Moto.Launch(false), windows = Moto.Launch(true);
            Find(linux);
            Find(windows);
            var notReady = Assert.Throws<AggregateException>(() => Operations().GetPasswordAsync(linux, "key", CancellationToken.None).Wait()).InnerException;
            Assert.IsType<Ec2AddInException>(notReady);
            Assert.Null(notReady.InnerException);

            string pem = "-----BEGIN RSA PRIVATE KEY-----\n" + Convert.ToBase64String(new byte[600]) + "\n-----END RSA PRIVATE KEY-----";
            var failure = Assert.Throws<AggregateException>(() => Operations().GetPasswordAsync(windows, pem, CancellationToken.None).Wait()).InnerException;
            Assert.IsType<DecryptionException>(failure);
        }
    }
}
