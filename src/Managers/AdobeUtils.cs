using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TaldeNo.Helpers;

namespace TaldeNo.Managers
{
    public class AdobeUtils
    {
        /// <summary>
        /// {0} is ".cn" for the CN region and empty otherwise. {1} serial number, {2} model name,
        /// {3} device status.
        /// </summary>
        private static readonly string ServerUrl = @"https://updates{0}.example/pub/APService/Notebook/Promotion/Adobe/Qualification?sn={1}&model={2}&device={3}";

        /// <summary>
        /// The server's reply as a JSON object string, "" on any failure. It must be an object,
        /// because CheckAdobeStatus parses it as one.
        /// </summary>
        public static async Task<string> CheckAdobeQualificationByHttp(DeviceManager.TaldeNoDeviceStatus status)
        {
            try
            {
                string regionCode = (GlobalVariable.currentWebApiRegion == "CN") ? ".cn" : "";
                string url = string.Format(ServerUrl, regionCode, Uri.EscapeDataString(ManufacturerHelp.GetBIOSSerialNumber()), Uri.EscapeDataString(ManufacturerHelp.GetModelName()), status);
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    string result = JObject.Parse(await client.GetStringAsync(url)).ToString(Formatting.None);
                    LogManager.Log("Adobe status = " + result, LogManager.LogLevel.Critical, "CheckAdobeQualificationByHttp");
                    return result;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "CheckAdobeQualificationByHttp");
                return "";
            }
        }
    }
}
