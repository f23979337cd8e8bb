/*
 * Hosts the two workers as a Windows service. OnStart loads both configurations, creates the
 * logger, writes this service's version to the registry, then creates and starts the update worker
 * and the log-forwarding worker and runs one update check at once. Any exception in that sequence
 * is logged and the version value is cleared. OnStop disposes whichever workers were created.
 */
using ConfigManager.Helpers;
using Core.Helpers;
using Core.Registry;
using LogManager;
using System;
using System.ComponentModel;
using System.ServiceProcess;
using UpdaterService.Workers;

namespace UpdaterService
{
    public class UpdaterService : ServiceBase
    {
        private const string UPDATER_VERSION_REGISTRY_KEY = "UpdaterServiceVersion";

        private ILogger Logger { get; set; }

        private UpdateServiceWorker _updateServiceWorker;
        private IikoMessageSendWorker _iikoMessageSendWorker;

        private IContainer components;

        public UpdaterService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // Configuration loading sits outside the try block, so a failure here is neither
            // caught nor logged by this method.
            PluginConfigLoader.Load();
            VeldatixConfigLoader.Load();

            Logger = new Logger("UpdaterService");

            try
            {
                Logger.Info("Starting...");

                Registry.Current.WriteRegistryValue(UPDATER_VERSION_REGISTRY_KEY, "1.0.0.40543");

                _updateServiceWorker = new UpdateServiceWorker(Logger);
                _updateServiceWorker.Start();

                _iikoMessageSendWorker = new IikoMessageSendWorker(Logger);
                _iikoMessageSendWorker.Start();

                // Runs one update check synchronously on the start thread; an exception from it
                // falls into the catch below.
                _updateServiceWorker.Elapsed();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                // After a failed start, the registry holds an empty version instead of the one
                // written above.
                Registry.Current.WriteRegistryValue(UPDATER_VERSION_REGISTRY_KEY, string.Empty);
            }
        }

        protected override void OnStop()
        {
            Logger.Info("Stoping...");

            // The null-conditional calls cover a start that threw before a worker was created.
            _updateServiceWorker?.Dispose();
            _iikoMessageSendWorker?.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ServiceName = "VeldatixUpdaterService";
        }
    }
}
