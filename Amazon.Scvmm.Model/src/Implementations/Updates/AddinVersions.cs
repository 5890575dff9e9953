using System.Collections.Generic;
using Amazon.Scvmm.Model.Interfaces.Updates;
using Newtonsoft.Json;

namespace Amazon.Scvmm.Model.Implementations.Updates
{
    /// <summary>
    /// Implementation of <see cref="IAddinVersions"/> that aids in deserializing a JSON representation
    /// of a <code>IAddinVersions</code> object.
    /// </summary>
    public class AddinVersions : IAddinVersions
    {
        /// <summary>
        /// Json.NET calls this constructor during deserialization, because the properties have
        /// private setters. Either argument may be null when its key is missing from the document.
        /// </summary>
        public AddinVersions(AddinVersion currentVersion, AddinVersion[] previousVersions)
        {
            // A missing current version is replaced by version 0.0 with empty strings. This keeps
            // CurrentVersion non-null for the URI rewriting that runs after deserialization.
            CurrentVersion = currentVersion ?? AddinVersion.GetDefaultAddinVersion();
            // A missing list becomes an empty array, so enumerating previous versions never throws
            // on null.
            PreviousVersions = previousVersions ?? new AddinVersion[0];
        }

        /// <summary>
        /// The release information for the current version.
        /// </summary>
        [JsonProperty(PropertyName = "currentVersion")]
        public IAddinVersion CurrentVersion { get; private set; }

        /// <summary>
        /// A list of release information for any previous, supported versions.
        /// </summary>
        [JsonProperty(PropertyName = "previousVersions")]
        public IEnumerable<IAddinVersion> PreviousVersions { get; private set; }
    }
}
