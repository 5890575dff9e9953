using System;
using System.Globalization;
using System.Security.Principal;
using Amazon.Scvmm.Tools.Utilities.Logging;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// An AWS SDK profile named after the identity of the current Windows user.
    /// </summary>
    public class WindowsUserSyteRioProfile : SyteRioProfileBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsUserSyteRioProfile"/> class.
        /// </summary>
        /// <param name="logger">A logger to use for logging information about the operations.</param>
        /// <exception cref="InvalidOperationException">Unable to get the identity of the current Windows user.</exception>
        public WindowsUserSyteRioProfile(ILogger logger) :
			base(GetWindowsIdentityName(logger), logger)
        {
        }

        /// <summary>
        /// Gets the name of the windows identity.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <returns>The name of the current Windows identity.</returns>
        /// <exception cref="ArgumentNullException">logger</exception>
        /// <exception cref="InvalidOperationException">Unable to get the identity of the current Windows user</exception>
        private static string GetWindowsIdentityName(ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            // GetCurrent returns a handle that must be disposed. The name is copied to a string
            // before the using block closes the identity.
            using (var currentUser = WindowsIdentity.GetCurrent())
            {
                // An empty name is treated like a missing identity, because the base profile would
                // get a name that cannot be used.
                if (currentUser == null || string.IsNullOrEmpty(currentUser.Name))
                {
                    logger.Error("Could not get the identity of the current Windows user");
                    throw new InvalidOperationException("Unable to get the identity of the current Windows user");
                }

                logger.DebugFormat(
                    CultureInfo.InvariantCulture,
                    "The active Windows identity is '{0}'",
                    currentUser.Name);
                return currentUser.Name;
            }
        }
    }
}
