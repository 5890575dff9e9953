using System;
using Amazon.Scvmm.Model.Interfaces.Updates;
using Newtonsoft.Json;

namespace Amazon.Scvmm.Model.Implementations.Updates
{
    /// <summary>
    /// Version information for an Addin Version. Contains both Addin-specific and DCM-specific information.
    /// </summary>
    public class AddinVersion : IAddinVersion
    {
        /// <summary>
        /// Gets or sets the major version number of this version.
        /// </summary>
        [JsonProperty(PropertyName = "majorVersion")]
        public int MajorVersion { get; set; }

        /// <summary>
        /// Gets or sets the minor version number.
        /// </summary>
        [JsonProperty(PropertyName = "minorVersion")]
        public int MinorVersion { get; set; }

        /// <summary>
        /// Gets or sets the URL or file path to the release file for this version.
        /// </summary>
        [JsonProperty(PropertyName = "filename")]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets a human-readable description of this version and what has changed.
        /// </summary>
        [JsonProperty(PropertyName = "comments")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the date on which this version was released.
        /// </summary>
        [JsonProperty(PropertyName = "releaseDate")]
        public DateTimeOffset ReleaseDate { get; set; }

        /// <summary>
        /// Gets a default version with empty values.
        /// </summary>
        /// <returns>A default version object with version 0.0, no file name and no description,
        /// released now.</returns>
        internal static AddinVersion GetDefaultAddinVersion()
        {
            // Every field is set to a non-null value, so callers can read FileName and Description
            // without null checks. ReleaseDate is taken from the local clock at the time of the
            // call, so two default versions made at different times differ in that field.
            AddinVersion defaultVersion = new AddinVersion
            {
                Description = String.Empty,
                FileName = String.Empty,
                MajorVersion = 0,
                MinorVersion = 0,
                ReleaseDate = DateTimeOffset.Now
            };

            // A new instance is returned on every call. Callers that change FileName on the result
            // do not affect any other default version.
            return defaultVersion;
        }
    }
}
