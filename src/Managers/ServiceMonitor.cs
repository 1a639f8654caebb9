using System;
using System.ServiceProcess;

namespace TaldeNo.Managers
{
    public class ServiceMonitor
    {
        // The product's services the code names: the software manager under the SCI registry key
        // and the system diagnosis whose data folder the activation check reads.
        private static readonly string[] ServiceNames = { "BriveriaSoftwareManager", "BriveriaSystemDiagnosis" };

        public static void GetAllServiceStatus()
        {
            foreach (string serviceName in ServiceNames)
            {
                try
                {
                    using (var service = new ServiceController(serviceName))
                    {
                        LogManager.Log($"{serviceName} Status = {service.Status}", LogManager.LogLevel.Critical, "GetAllServiceStatus");
                    }
                }
                catch (Exception ex)
                {
                    // A service that is not installed throws here and is only logged.
                    LogManager.Log($"{serviceName}, Message = {ex.Message}", LogManager.LogLevel.Critical, "GetAllServiceStatus");
                }
            }
        }
    }
}
