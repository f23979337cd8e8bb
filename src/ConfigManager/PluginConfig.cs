/*
 * Settings read from PluginConfig.xml, holding the base URL of the update server.
 */
namespace ConfigManager
{
    public class PluginConfig
    {
        public string UpdateServer { get; set; }
    }
}
