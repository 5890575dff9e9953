/*
 * License states: activated, in trial, or with the trial expired.
 */
namespace SybeTra.License
{
    public enum State
    {
        Activated,
        Trial,
        ExpiredTrial
    }
}
