/*
 * Keeps a separate plugin updater service installed at the version the update server reports. Each
 * Elapsed call compares the server's version with the one stored in the registry. When they
 * differ, it uninstalls the current service, downloads its executable and a package archive,
 * replaces the archived files in the install folder, then installs and starts the service. This
 * worker reads the registry version but never writes it.
 */
using ConfigManager;
using ConfigManager.Helpers;
using Core;
using Core.Helpers;
using Core.Registry;
using LogManager;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Workers;

namespace UpdaterService.Workers
{
    class UpdateServiceWorker : BaseWorker
    {
        private const string PLUGIN_UPDATER_FOLDER = "PluginUpdater";
        private const string PLUGIN_UPDATER_ZIP_NAME = "PluginUpdaterServicePackages.zip";
        private const string PLUGIN_UPDATER_EXE_NAME = "PluginUpdaterService.exe";
        private const string PLUGIN_UPDATER_VERSION_REGISTRY_KEY = "PluginUpdaterServiceVersion";
        private const string PLUGIN_UPDATER_START_COMMAND = "Sc start VeldatixPluginUpdaterService";

        /// <summary>
        /// The executable is downloaded straight into the install folder. The archive goes to the
        /// temp folder and is only read from there.
        /// </summary>
        private string PluginUpdaterFolderPath => Path.Combine(PathHelper.RootFolderPath, PLUGIN_UPDATER_FOLDER);
        private string PluginUpdaterZipPath => Path.Combine(PathHelper.TempFolderPath, PLUGIN_UPDATER_ZIP_NAME);
        private string PluginUpdaterExePath => Path.Combine(PluginUpdaterFolderPath, PLUGIN_UPDATER_EXE_NAME);

        public UpdateServiceWorker(ILogger logger)
            : base(nameof(UpdateServiceWorker), TimeSpan.FromMinutes(1), logger)
        {
        }

        public override void Elapsed()
        {
            var version = WebHelper.GetLastServiceVersion(ConfigStorage.PluginConfig.UpdateServer);

            // An empty or whitespace answer leaves the installed service untouched until the next
            // call.
            if (string.IsNullOrWhiteSpace(version))
            {
                Logger.Warning("Service's new version is not found");
                return;
            }

            var oldVersion = Registry.Current.ReadRegistryValue(PLUGIN_UPDATER_VERSION_REGISTRY_KEY, string.Empty);

            // Any inequality triggers a reinstall, so a lower server version is installed as well.
            if (version != oldVersion)
            {
                Logger.Warning($"PluginUpdaterService version {version} installing");

                // Order matters: the service is uninstalled before the download overwrites its
                // executable, and it is installed only after extraction.
                DeleteAllComponents();
                LoadAllComponents();
                InstallAllComponents();

                Logger.Warning($"PluginUpdaterService version {version} installed");
            }
        }

        private void DeleteAllComponents()
            => CMD.RunUninstallService(PluginUpdaterExePath);

        private void LoadAllComponents()
        {
            // Both folders are created first because the downloads write directly into them.
            if (!Directory.Exists(PluginUpdaterFolderPath))
                Directory.CreateDirectory(PluginUpdaterFolderPath);

            if (!Directory.Exists(PathHelper.TempFolderPath))
                Directory.CreateDirectory(PathHelper.TempFolderPath);

            WebHelper.DownloadWebFile(WebHelper.GetPluginUpdaterServiceLoadUrl(ConfigStorage.PluginConfig.UpdateServer), PluginUpdaterExePath);
            WebHelper.DownloadWebFile(WebHelper.GetPackagesPluginUpdaterServiceLoadUrl(ConfigStorage.PluginConfig.UpdateServer), PluginUpdaterZipPath);
        }

        private void InstallAllComponents()
        {
            // Files the archive is about to extract are deleted first, because
            // ZipFile.ExtractToDirectory without an overwrite option throws IOException when a
            // target file already exists. Files not in the archive stay in place.
            using (var archive = ZipFile.OpenRead(PluginUpdaterZipPath))
            {
                archive.Entries
                    .Select(i => Path.Combine(PluginUpdaterFolderPath, i.FullName))
                    .Where(oldFilePath => File.Exists(oldFilePath))
                    .ToList()
                    .ForEach(oldFilePath => File.Delete(oldFilePath));
            }

            ZipFile.ExtractToDirectory(PluginUpdaterZipPath, PluginUpdaterFolderPath);

            CMD.RunInstallService(PluginUpdaterExePath);

            // Starts the newly installed service by name through the sc command.
            CMD.Run(PLUGIN_UPDATER_START_COMMAND, false);
        }
    }
}
