/*
 * Deserializes an XML file from the application base directory into the requested type. A missing
 * file or invalid XML throws to the caller.
 */
using Core.Helpers;
using System.IO;
using System.Xml.Serialization;

namespace ConfigManager.Helpers
{
    static class ConfigLoader
    {
        public static T Load<T>(string fileName)
        {
            using (var stream = File.OpenRead(Path.Combine(PathHelper.RootFolderPath, fileName)))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }
}
