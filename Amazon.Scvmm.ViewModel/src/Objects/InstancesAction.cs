/*
 * Lists four actions; with no explicit values, they number 0 to 3 in order.
 */
namespace Amazon.Scvmm.ViewModel.Objects
{
    public enum InstancesAction
    {
        Start,
        Stop,
        Reboot,
        Terminate
    }
}
