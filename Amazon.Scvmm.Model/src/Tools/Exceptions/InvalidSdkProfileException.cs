namespace Amazon.Scvmm.Tools.Utilities.Exceptions
{
    /// <summary>The AWS SDK has no credentials under the profile name.</summary>
    public class InvalidSdkProfileException : Ec2AddInException
    {
        public InvalidSdkProfileException(string profileName, string message)
            : base(message)
        {
            this.ProfileName = profileName;
        }

        public string ProfileName { get; private set; }
    }
}
