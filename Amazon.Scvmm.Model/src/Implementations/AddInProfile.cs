/*
 * Holds the name of the current add-in user, taken from the VMM user details. AddInSettings uses
 * this name as the key for the SDK credential profile and the settings file entry.
 */
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Amazon.Scvmm.Tools.Utilities.Exceptions;
using Microsoft.SystemCenter.VirtualMachineManager.UIAddIns;

namespace Amazon.Scvmm.Model.Implementations
{
    public class AddInProfile : ISyteRioProfile
    {

        public AddInProfile()
        {
        }

        public string Name { get; private set; }

        /// <summary>
        /// A null userDetails leaves Name unchanged, which may still be null if it was never set.
        /// </summary>
        public void UpdateWith(UserDetails userDetails)
        {
            if (userDetails != null)
            {
                Name = userDetails.UserName;
            }
        }
    }
}
