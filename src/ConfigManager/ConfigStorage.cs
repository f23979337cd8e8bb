/*
 * Holds the loaded configuration objects in static properties shared by the whole process.
 */
namespace ConfigManager
{
    public static class ConfigStorage
    {
        public static PluginConfig PluginConfig { get; set; }
        public static VeldatixConfig VeldatixConfig { get; set; }
    }
}
