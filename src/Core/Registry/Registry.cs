/*
 * Reads and writes string values under HKLM\SOFTWARE\Veldatix through one shared instance,
 * Current.
 */
namespace Core.Registry
{
    public class Registry
    {
        private const string KEY_PATH = @"SOFTWARE\Veldatix";

        public static Registry Current { get; } = new Registry();

        public void WriteRegistryValue(string name, string value)
        {
            // CreateSubKey opens the key, creating it first when it is missing.
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(KEY_PATH))
                key.SetValue(name, value);
        }

        public string ReadRegistryValue(string name, string defaultValue)
        {
            // Returns the default when the key is missing or when the value is not a string.
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(KEY_PATH))
                return key?.GetValue(name, defaultValue) as string ?? defaultValue;
        }
    }
}
