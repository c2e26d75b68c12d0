// Stand-in for the vendor's error-report server: listens on the loopback address given as the
// first argument (by default the one in DATools' App.config), prints each report and answers OK.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ErrorReceiver
{
    static class Program
    {
        static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8765/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening for error reports on " + prefix);

            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                using (StreamReader sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    Console.WriteLine("---- Error report " + DateTime.Now + " ----");
                    Console.WriteLine(sr.ReadToEnd());
                }
                byte[] ok = Encoding.UTF8.GetBytes("OK");
                ctx.Response.OutputStream.Write(ok, 0, ok.Length);
                ctx.Response.Close();
            }
        }
    }
}
