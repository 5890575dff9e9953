/*
 * Selects Updater's configuration source: SettingsConfiguration, RegistryConfiguration, or a
 * caller-assigned object.
 */
namespace SybeTra.AppUpdater
{
    public enum ConfigurationType
    {
        Settings,
        Registery,
        Custom
    }
}
