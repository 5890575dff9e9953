/*
 * Wraps an IAddinVersion for display and rejects null. FriendlyVersion is built once at
 * construction as "major.minor", so 2 and 5 give "2.5". Description, FileName and ReleaseDate read
 * through the wrapped object on each access.
 */
using System;
using System.Globalization;
using Amazon.Scvmm.Model.Interfaces.Updates;
using GalaSoft.MvvmLight;

namespace Amazon.Scvmm.ViewModel.Updates
{
    public class AddinVersionViewModel : ViewModelBase
    {
        public AddinVersionViewModel(IAddinVersion addinVersion)
        {
            if (addinVersion == null)
            {
                throw new ArgumentNullException("addinVersion");
            }

            this.AddinVersion = addinVersion;
            // The string is computed and stored once, so later changes to the wrapped version
            // numbers do not change FriendlyVersion.
            this.FriendlyVersion = string.Format(
                CultureInfo.CurrentCulture,
                "{0}.{1}",
                this.AddinVersion.MajorVersion,
                this.AddinVersion.MinorVersion);
        }

        protected IAddinVersion AddinVersion { get; private set; }

        public string FriendlyVersion { get; private set; }

        public string Description
        {
            get
            {
                return this.AddinVersion.Description;
            }
        }

        public string FileName
        {
            get
            {
                return this.AddinVersion.FileName;
            }
        }

        public DateTimeOffset ReleaseDate
        {
            get
            {
                return this.AddinVersion.ReleaseDate;
            }
        }
    }
}
