/*
 * Entry point that hands one UpdaterService instance to ServiceBase.Run, which then runs it as a
 * Windows service.
 */
using System.ServiceProcess;

namespace UpdaterService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[]
            {
                new UpdaterService()
            };

            ServiceBase.Run(ServicesToRun);
        }
    }
}
