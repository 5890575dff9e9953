/*
 * Outcomes of a license activation attempt, from valid to several failure kinds.
 */
namespace SybeTra.License
{
    public enum ActivationStatus
    {
        Valid,
        NotFound,
        InvalidFormat,
        TooManyActivation,
        Blacklisted,
        Error
    }
}
