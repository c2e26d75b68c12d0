using System;
using System.Configuration;
using System.Net;

namespace EVDELIX.Advantage.DATools
{
    /// <summary>
    /// Sends an error report (message and stack trace) as an HTTP POST to the address in the
    /// program's configuration; a failed delivery throws.
    /// </summary>
    public class ErrorSend
    {
        public void send(string message, string stackTrace)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(typeof(ErrorSend).Assembly.Location);
            string url = config.AppSettings.Settings["ErrorReportUrl"].Value;

            using (WebClient client = new WebClient())
            {
                client.UploadString(url, "POST", "Message:\n" + message + "\n\nStack:\n" + stackTrace);
            }
        }
    }
}
