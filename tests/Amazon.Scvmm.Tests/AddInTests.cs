using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Amazon.Scvmm.Model.Implementations;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Model.Interfaces.Updates;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using Xunit;
using Host = Microsoft.SystemCenter.VirtualMachineManager.UIAddIns.PowerShell;

namespace Amazon.Scvmm.Tests
{
    public class AddInTests
    {
        [Fact]
        public void SettingsAreReadFromAndSavedToTheSettingsFile()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Amazon", "Scvmm", "addin-settings.json");
            if (Directory.Exists(Path.GetDirectoryName(file)))
                Directory.Delete(Path.GetDirectoryName(file), true);
            Moto.Container.Resolve<AddInSettings>().ClearSettings();
            Assert.True(File.Exists(file));

            var stored = new Dictionary<string, Dictionary<string, string>>
            {
                { "tester", new Dictionary<string, string> { { "DefaultRegion", "eu-west-1" }, { "NeverConfirmStop", "True" } } },
                { "someone else", new Dictionary<string, string> { { "DefaultRegion", "us-west-2" } } }
            };
            File.WriteAllText(file, JsonConvert.SerializeObject(stored));
            // A new instance reads the file, as the add-in does when it starts.
            var settings = new AddInSettings(Moto.Container.Resolve<Tools.Utilities.Logging.ILogger>(), Moto.Container.Resolve<ISyteRioProfile>(), Moto.Container.Resolve<INotificationRepository>());
            Assert.Equal("eu-west-1", settings.DefaultRegionSystemName);
            Assert.Equal("True", settings["NeverConfirmStop"]);
            Assert.False(settings.HasSettings);

            settings.ClearSettings();
            var saved = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file));
            Assert.Equal(new[] { "someone else" }, saved.Keys);
        }

        [Fact]
        public void UpdateCheckComparesWithThePublishedVersion()
        {
            string published = null;
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:18123/updates/");
                listener.Start();
                new Thread(() =>
                {
                    while (listener.IsListening)
                    {
                        try
                        {
                            var context = listener.GetContext();
                            if (published == null)
                                context.Response.StatusCode = 404;
                            else
                            {
                                byte[] body = Encoding.UTF8.GetBytes(published);
                                context.Response.OutputStream.Write(body, 0, body.Length);
                            }
                            context.Response.Close();
                        }
                        catch (Exception) { return; }
                    }
                }) { IsBackground = true }.Start();

                var checker = Moto.Container.Resolve<IAddinUpdateChecker>();
                published = "{\"currentVersion\":{\"majorVersion\":1,\"minorVersion\":3,\"filename\":\"ec2-scvmm-1.3.zip\",\"comments\":\"new\",\"releaseDate\":\"2026-12-01T00:00:00Z\"},\"previousVersions\":[]}";
                var newer = checker.CheckForNewVersionAsync().Result;
                Assert.Equal(UpdateCheckResult.NewerVersionAvailable, newer.Item1);
                Assert.Equal("http://127.0.0.1:18123/updates/ec2-scvmm-1.3.zip", newer.Item2.CurrentVersion.FileName);

                published = published.Replace("\"minorVersion\":3", "\"minorVersion\":0");
                Assert.Equal(UpdateCheckResult.UsingMostRecentVersion, checker.CheckForNewVersionAsync().Result.Item1);
                published = null;
                Assert.Equal(UpdateCheckResult.CouldNotCheckForUpdates, checker.CheckForNewVersionAsync().Result.Item1);
            }
        }

        [Fact]
        public void HostGroupScriptGoesToTheConsoleAndItsAnswerIsRead()
        {
            var console = new Host.PowerShellContext();
            string script = null;
            console.ScriptRunner = s => { script = s; return new object[] { " US East (Virginia)" }; };
            ((IPowerShellContext)Moto.Container.Resolve<IPowerShellContext>()).PowerShellContext = console;

            var creator = Moto.Container.Resolve<IRegionHostGroupCreator>();
            var done = new ManualResetEventSlim();
            bool created = false;
            creator.RegionsCreated += (s, result) => { created = result; done.Set(); };
            creator.CreateHostGroupsForRegions();
            Assert.True(done.Wait(10000));
            Assert.True(created);
            Assert.Contains("GetResource", script);

            console.ScriptRunner = s => { throw new InvalidOperationException("refused"); };
            done.Reset();
            creator = Moto.Container.Resolve<IRegionHostGroupCreator>();
            creator.RegionsCreated += (s, result) => { created = result; done.Set(); };
            creator.CreateHostGroupsForRegions();
            Assert.True(done.Wait(10000));
            Assert.False(created);
        }
    }
}
