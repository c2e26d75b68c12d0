/*
 * Checks that ErrorSend posts an error message and its stack text to the address in the
 * ErrorReportUrl app setting. The first test listens on that address with an HttpListener, reads
 * one request body on a worker task and looks for both strings in it. The second test sends while
 * nothing is listening and expects a WebException.
 */
using System.Configuration;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using EVDELIX.Advantage.DATools;
using Xunit;

namespace DATools.Tests
{
    public class ErrorSendTests
    {
        static string Url()
        {
            // The setting comes from the config file of the assembly that holds ErrorSend, not
            // from the test runner's own config.
            return ConfigurationManager.OpenExeConfiguration(typeof(ErrorSend).Assembly.Location).AppSettings.Settings["ErrorReportUrl"].Value;
        }

        [Fact]
        public void SendDeliversTheMessageAndStackToTheConfiguredAddress()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(Url());
            listener.Start();
            try
            {
                // The listener waits on a worker task so that send can run on this thread; Result
                // then blocks until one request has arrived and its body has been read.
                Task<string> received = Task.Run(() =>
                {
                    HttpListenerContext ctx = listener.GetContext();
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    // Closing the response completes the HTTP exchange on the sending side.
                    ctx.Response.Close();
                    return body;
                });
                new ErrorSend().send("Object reference not set", "at DATools.TruckManager.ChangeView()");
                Assert.Contains("Object reference not set", received.Result);
                Assert.Contains("at DATools.TruckManager.ChangeView()", received.Result);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void AFailedDeliveryThrows()
        {
            Assert.Throws<WebException>(() => new ErrorSend().send("boom", "stack"));
        }
    }
}
