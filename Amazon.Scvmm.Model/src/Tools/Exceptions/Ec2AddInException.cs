namespace Amazon.Scvmm.Tools.Utilities.Exceptions
{
    using System;

    /// <summary>A failure of the add-in that the views report to the user.</summary>
    public class Ec2AddInException : Exception
    {
        public Ec2AddInException(string message)
            : base(message)
        {
        }

        public Ec2AddInException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
