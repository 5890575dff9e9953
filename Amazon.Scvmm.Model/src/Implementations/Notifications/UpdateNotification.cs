/*
 * Wraps an available add-in version as a notification. Its title comes from a resource template
 * filled with the product name. It also exposes the version's file name as a Uri and its major and
 * minor numbers as a Version.
 */
namespace Amazon.Scvmm.Model.Implementations.Notifications
{
    using System;
    using System.Globalization;
    using Model.Interfaces.Updates;
    using Model.Properties;

    public class UpdateNotification : NotificationBase
    {
        private IAddinVersion newVersion;

        /// <summary>
        /// Base-constructor arguments are evaluated in order, so the null check in
        /// GetUpdateNotificationTitle throws ArgumentNullException before updateVersion.Description
        /// is read.
        /// </summary>
        public UpdateNotification(IAddinVersion updateVersion) :
            base(GetUpdateNotificationTitle(updateVersion), updateVersion.Description, updateVersion.ReleaseDate, false)
        {
            this.newVersion = updateVersion;
            // The string Uri constructor accepts only an absolute URI, so a relative FileName
            // makes construction throw.
            this.VersionUri = new Uri(updateVersion.FileName);
            // Only major and minor are kept, so any comparison against AddinVersion ignores build
            // and revision.
            this.AddinVersion = new Version(updateVersion.MajorVersion, updateVersion.MinorVersion);
        }
        public Uri VersionUri { get; private set; }

        public Version AddinVersion { get; private set; }

        private static string GetUpdateNotificationTitle(IAddinVersion updateVersion)
        {
            if (updateVersion == null)
            {
                throw new ArgumentNullException("updateVersion");
            }

            string notificationTitle = string.Format(
                CultureInfo.CurrentCulture,
                Resources.UpdateNotification_TitleTemplate,
                Resources.ProductName);

            return notificationTitle;
        }
    }
}
