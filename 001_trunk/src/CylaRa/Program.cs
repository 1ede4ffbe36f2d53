/*
 * Starts the process as a Windows service that runs a Service1 instance.
 */
using System.ServiceProcess;

namespace CylaRa
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new Service1());
        }
    }
}
