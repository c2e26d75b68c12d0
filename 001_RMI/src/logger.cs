/*
 * Writes messages to the Windows Application event log under a named source, optionally echoing
 * each one to the console. The constructor registers the source if it does not exist yet, which
 * usually requires administrator rights.
 */
using System;
using System.Diagnostics;

namespace RMI
{
    public class logger
    {
        private string sourceApp;
        private bool debugMode;

        public logger(string app)
        {
            sourceApp = app;
            if (EventLog.SourceExists(sourceApp) != true)
            {
                EventLog.CreateEventSource(sourceApp, "Application");
            }
        }

        public void debug_mode()
        {
            debugMode = true;
        }

        /// <summary>
        /// type 0 gives Information, 1 Warning and 2 Error, and any other number stays Information;
        /// id becomes the event ID.
        /// </summary>
        public void log_msg(string msg, int id, int type)
        {
            EventLogEntryType EvtType = EventLogEntryType.Information;

            switch (type)
            {
                case 0:
                    EvtType = EventLogEntryType.Information;
                    break;
                case 1:
                    EvtType = EventLogEntryType.Warning;
                    break;
                case 2:
                    EvtType = EventLogEntryType.Error;
                    break;
            }

            // Console echo happens only after debug_mode is called, and nothing turns it off
            // again.
            if (debugMode != false)
            {
                Console.WriteLine(msg);
            }
            EventLog.WriteEntry(sourceApp, msg, EvtType, id);
        }

    }

    /// <summary>
    /// Chooses the hive that regedit opens.
    /// </summary>
    public enum REG_TYPE
    {
        HKCU = 0,
        HKLM = 1,
    }

}
