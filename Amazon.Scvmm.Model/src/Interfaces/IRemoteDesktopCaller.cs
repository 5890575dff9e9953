/*
 * Declares one method that takes an IP address string for a remote desktop call.
 */
namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IRemoteDesktopCaller
    {
        void CallRemoteDesktop(string ip);
    }
}
