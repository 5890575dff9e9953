/*
 * Checks the trial and licence state that Manager derives from the encrypted launch store in
 * Settings. A helper writes that store as an earlier launch would have left it, and the
 * constructor clears the key and the store before each test. The tests cover trial day counting,
 * expiry, a damaged store, a key that does not verify, and refused registrations.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using CloudStandIn;
using FTP.Managers;
using FTP.Properties;
using SybeTra.License;
using Xunit;

namespace FTP.Tests
{
    /// <summary>The trial and the licence as MainWindowViewModel reads them, through Manager.</summary>
    [Collection("Settings")]
    public class LicenceTests
    {
        /// <summary>Writes the store as a launch on an earlier day would have left it.</summary>
        private static void Store(DateTime lastLaunch, int daysUsed, string licenseHash = null)
        {
            var information = new LicenseInformation { LastLaunchDate = lastLaunch, TrialDayUsed = daysUsed, LicenseHash = licenseHash };
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(LicenseInformation)).Serialize(writer, information);
                // The serialized record is encrypted with the Protection helpers, so Manager can
                // decrypt it the way it reads a real store.
                Settings.Default.Information = Protection.Encrypt(writer.ToString(), Protection.Passphrase(), Protection.Salt(), "SHA1", 2, Protection.Vector(), 256);
            }
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with no key and no
        /// store.
        /// </summary>
        public LicenceTests()
        {
            Settings.Default.LicenseKey = null;
            Settings.Default.Information = null;
        }

        [Fact]
        public void FirstLaunchIsATrialWithTenDaysLeft()
        {
            var manager = new Manager();

            Assert.Equal(State.Trial, manager.ProductState);
            Assert.Equal(10, manager.NumberOfTrialDaysLeft);
        }

        [Fact]
        public void ALaunchOnALaterDayCountsOneDayAndTheSameDayDoesNot()
        {
            // Three days used with the last launch two days ago: this launch counts one more day,
            // so 10 − (3 + 1) = 6 days are left.
            Store(DateTime.UtcNow.AddDays(-2), 3);
            var manager = new Manager();

            Assert.Equal(State.Trial, manager.ProductState);
            // Reading the state twice must not count another day.
            Assert.Equal(State.Trial, manager.ProductState);
            Assert.Equal(6, manager.NumberOfTrialDaysLeft);
            // A second Manager on the same day still sees 6, so the store was updated with today's
            // date.
            Assert.Equal(6, new Manager().NumberOfTrialDaysLeft);
        }

        [Fact]
        public void TheTrialEndsAfterTenDaysOrWithADamagedStore()
        {
            // Ten days used with the last launch yesterday makes today the eleventh day, past the
            // ten-day trial.
            Store(DateTime.UtcNow.AddDays(-1), 10);
            Assert.Equal(State.ExpiredTrial, new Manager().ProductState);

            // A store that cannot be decrypted counts as an expired trial, not as a new one.
            Settings.Default.Information = "not a store";
            Assert.Equal(State.ExpiredTrial, new Manager().ProductState);
        }

        [Fact]
        public void AKeyWhoseSignatureDoesNotVerifyIsNotActivated()
        {
            // The stored licence hash and the key below do not verify together, so the product
            // stays in trial.
            Store(DateTime.UtcNow, 1, Convert.ToBase64String(new byte[256]));
            Settings.Default.LicenseKey = "ABCD-EFGH-IJKL";

            Assert.Equal(State.Trial, new Manager().ProductState);
        }

        [Fact]
        public void RegisterWithoutAKeyIsAnErrorAndActivatesNothing()
        {
            var manager = new Manager();

            Assert.Equal(ActivationStatus.Error, manager.Register(""));
            Assert.Equal(State.Trial, manager.ProductState);
        }

        [Fact]
        public void TheLicenceServerRefusesAKeyAndTheTrialGoesOn()
        {
            var manager = new Manager();
            // A licence server listens on port 8765 during registration; once it refuses the key,
            // the state stays Trial and no key is saved.
            using (var server = new CloudServer(8765))
            {
                server.Start();
                Assert.Equal(ActivationStatus.NotFound, manager.Register("ABCD-EFGH-IJKL"));
            }
            Assert.Equal(State.Trial, manager.ProductState);
            Assert.Null(Settings.Default.LicenseKey);
        }
    }
}
