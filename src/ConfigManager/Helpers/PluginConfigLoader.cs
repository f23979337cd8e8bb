/*
 * Reads PluginConfig.xml and stores the result in ConfigStorage.PluginConfig, replacing any
 * earlier value.
 */
namespace ConfigManager.Helpers
{
    public static class PluginConfigLoader
    {
        public static void Load() => ConfigStorage.PluginConfig = ConfigLoader.Load<PluginConfig>("PluginConfig.xml");
    }
}
