/*
 * Reads VeldatixConfig.xml into ConfigStorage.VeldatixConfig, replacing any earlier value.
 */
namespace ConfigManager.Helpers
{
    public static class VeldatixConfigLoader
    {
        public static void Load() => ConfigStorage.VeldatixConfig = ConfigLoader.Load<VeldatixConfig>("VeldatixConfig.xml");
    }
}
