using System.Collections.Generic;
using Amazon.IdentityManagement.Model;
using Amazon.Scvmm.Model.Interfaces;

using SdkProfile = Amazon.IdentityManagement.Model.InstanceProfile;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// See <see cref="IIamInstanceProfile"/> for more details. 
    /// </summary>
    public class IamInstanceProfile : IIamInstanceProfile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IamInstanceProfile"/>
        /// class.
        /// </summary>
        /// <param name="instanceProfileId">The instance profile id.</param>
        /// <param name="profileName">Name of the profile.</param>
        /// <param name="path">The path.</param>
        public IamInstanceProfile(string instanceProfileId, string profileName, string path)
        {
            // Profiles built this way have no Arn and a default CreationTime, and they start with
            // an empty role list rather than null.
            InstanceProfileId = instanceProfileId;
            InstanceProfileName = profileName;
            Path = path;
            Roles = new List<Role>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IamInstanceProfile"/>
        /// class.
        /// </summary>
        /// <param name="profile">The profile.</param>
        public IamInstanceProfile(SdkProfile profile)
        {
            // This constructor requires Arn and InstanceProfileId to be non-null and throws
            // ArgumentException otherwise.
            PopulateWith(profile);
        }

        #region IIamInstanceProfile Members

        /// <inheritdoc/>
        public string Arn { get; private set; }

        /// <inheritdoc/>
        public string InstanceProfileId { get; private set; }

        /// <inheritdoc/>
        public System.DateTimeOffset CreationTime { get; private set; }

        /// <inheritdoc/>
        public string InstanceProfileName { get; private set; }

        /// <inheritdoc/>
        public string Path { get; private set; }

        /// <inheritdoc/>
        public IEnumerable<Role> Roles { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates with the specified values from the SDK..
        /// </summary>
        /// <param name="profile">The profile.</param>
        public void UpdateWith(SdkProfile profile)
        {
            // The roles are copied into a new list, so later changes to the SDK object's
            // collection do not change this profile's Roles. Only the roles are refreshed; every
            // other field keeps its value from construction.
            Roles = new List<Role>(profile.Roles);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Populates with the specified SDK Profile.
        /// </summary>
        /// <param name="profile">The profile.</param>
        private void PopulateWith(SdkProfile profile)
        {
            // The identifier is required because the permissions cache keys profiles by
            // InstanceProfileId.
            if (profile.Arn == null)
            {
                throw new System.ArgumentException("The ARN property is missing from the profile instance.", "profile");
            }
            if (profile.InstanceProfileId == null)
            {
                throw new System.ArgumentException("The InstanceProfileId property is missing from the profile instance.", "profile");
            }
            Arn = profile.Arn;
            InstanceProfileId = profile.InstanceProfileId;
            CreationTime = CallHelper.SDKDateTimeToOffset(profile.CreateDate);
            Path = profile.Path;
            InstanceProfileName = profile.InstanceProfileName;

            // Roles are filled through the same path later refreshes use, so creation and update
            // produce the same role list.
            UpdateWith(profile);
        }
        #endregion
    }
}
