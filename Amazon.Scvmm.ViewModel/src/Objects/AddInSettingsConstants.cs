/*
 * String constants whose values repeat their own names, so each key string is written once and
 * shared by every reference to it.
 */
namespace Amazon.Scvmm.ViewModel.Objects
{
    public static class AddInSettingsConstants
    {
        public const string NeverConfirmTermination = "NeverConfirmTermination";
        public const string NeverConfirmStart = "NeverConfirmStart";
        public const string NeverConfirmStop = "NeverConfirmStop";
        public const string NeverConfirmReboot = "NeverConfirmReboot";

        public const string RecentKeyPairPath1 = "RecentKeyPairPath1";
    }
}
