/*
 * Target type for VeldatixConfig.xml; with no members, deserializing it reads only the root
 * element.
 */
namespace ConfigManager
{
    public class VeldatixConfig
    {
    }
}
