/*
 * Paths relative to the application base directory; the Temp folder is only named here, not
 * created.
 */
using System;
using System.IO;

namespace Core.Helpers
{
    public static class PathHelper
    {
        public static string RootFolderPath => AppDomain.CurrentDomain.BaseDirectory;
        public static string TempFolderPath => Path.Combine(RootFolderPath, "Temp");
    }
}
