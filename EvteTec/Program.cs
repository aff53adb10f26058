using System.ServiceProcess;
using CalmeFen;
using CalmeFen.SQLServer;

namespace EvteTec
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
			{
				new EvteTecService()
			};
            // Hands control to the service control manager, which calls OnStart.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
