namespace Amazon.Scvmm.Tools.Utilities.Exceptions
{
    using System;

    /// <summary>An instance's password could not be decrypted with the key given.</summary>
    public class DecryptionException : Ec2AddInException
    {
        public DecryptionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
