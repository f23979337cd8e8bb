/*
 * Builds update URLs by appending fixed paths to a server base, and downloads text or files with
 * WebClient.
 */
using System.Net;

namespace Core.Helpers
{
    public static class WebHelper
    {
        private const string SERVICE_FOLDER = "PluginUpdaterService/";

        public static string GetLastServiceVersion(string server)
        {
            // Trimming turns "2.0.1\r\n" into "2.0.1" and whitespace-only content into an empty
            // string. Network or HTTP errors throw.
            using (var client = new WebClient())
                return client.DownloadString(server + SERVICE_FOLDER + "version").Trim();
        }

        public static string GetPluginUpdaterServiceLoadUrl(string server)
            => server + SERVICE_FOLDER + "PluginUpdaterService.exe";

        public static string GetPackagesPluginUpdaterServiceLoadUrl(string server)
            => server + SERVICE_FOLDER + "PluginUpdaterServicePackages.zip";

        public static void DownloadWebFile(string url, string path)
        {
            using (var client = new WebClient())
                client.DownloadFile(url, path);
        }
    }
}
