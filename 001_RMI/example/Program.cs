using System;
using RMI;
using RMI.Regedit;

namespace RMIExample
{
    /// <summary>
    /// Logs the message given on the command line to the Application event log, then writes a
    /// registry value and prints what reads back.
    /// Usage: RMIExample.exe "message" [type 0/1/2]
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            string msg = args.Length > 0 ? args[0] : "Hello from the RMI example";
            int type = args.Length > 1 ? Convert.ToInt32(args[1]) : 0;

            logger log = new logger("RMIExample");
            log.debug_mode();
            log.log_msg(msg, 1, type);

            regedit reg = new regedit("Software\\RMIExample", true);
            reg.writeValue("Path", msg);
            Console.WriteLine("Read back PATH: " + reg.readValue("PATH"));
            reg.close();
        }
    }
}
