/*
 * Lists the Logs folder path of each plugin folder under iiko\CashServer\Plugins in the user's
 * application data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Core.Helpers
{
    public static class IikoHelper
    {
        public static IEnumerable<string> SearchIikoPluginsLogsFolders()
        {
            var pluginsFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "iiko", "CashServer", "Plugins");

            // Gives an empty sequence when the Plugins folder is absent. Logs paths are built
            // without checking that they exist.
            return Directory.Exists(pluginsFolderPath)
                ? Directory.GetDirectories(pluginsFolderPath).Select(path => Path.Combine(path, "Logs"))
                : Enumerable.Empty<string>();
        }
    }
}
