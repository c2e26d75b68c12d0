/*
 * Tests the RMI logger and registry helper. The logger tests point Mono's event log at a temp
 * folder, write entries under a source and read them back from the Application log, or capture the
 * console to check debug echoing. The regedit tests write a value in each hive, reopen the key
 * read-only to read it back, and open a missing key to check reads and writes on it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RMI;
using RMI.Regedit;
using Xunit;

namespace DATools.Tests
{
    public class RMITests
    {
        [Fact]
        public void LogMsgWritesUnderItsSourceWithTheTypeAsked()
        {
            // Mono keeps event-log entries in files only with MONO_EVENTLOG_TYPE=local:<folder>.
            string folder = Path.Combine(Path.GetTempPath(), "datools-eventlog");
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            // The unique stamp picks out this run's entries from any earlier ones left in the
            // shared log folder.
            string stamp = Guid.NewGuid().ToString("N");

            logger log = new logger("RMITests");
            // The third argument chooses the entry type: 1 gives Warning, 2 gives Error and 5
            // gives Information.
            log.log_msg("warning " + stamp, 7, 1);
            log.log_msg("error " + stamp, 7, 2);
            log.log_msg("other " + stamp, 7, 5);

            // Single in the asserts below fails if an entry was written twice or not at all.
            EventLogEntry[] entries = new EventLog("Application").Entries.Cast<EventLogEntry>().Where(e => e.Source == "RMITests" && e.Message.EndsWith(stamp)).ToArray();
            Assert.Equal(EventLogEntryType.Warning, entries.Single(e => e.Message.StartsWith("warning")).EntryType);
            Assert.Equal(EventLogEntryType.Error, entries.Single(e => e.Message.StartsWith("error")).EntryType);
            Assert.Equal(EventLogEntryType.Information, entries.Single(e => e.Message.StartsWith("other")).EntryType);
        }

        [Fact]
        public void DebugModeEchoesToTheConsole()
        {
            // The log location is set again here because this test may run before the other one.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Path.GetTempPath(), "datools-eventlog"));
            TextWriter old = Console.Out;
            StringWriter echo = new StringWriter();
            Console.SetOut(echo);
            try
            {
                logger log = new logger("RMITests");
                // Written before debug_mode, so this line must not reach the console, and the
                // assertion expects only the echoed line.
                log.log_msg("quiet", 1, 0);
                log.debug_mode();
                log.log_msg("echoed", 1, 0);
            }
            finally
            {
                // Restoring the console writer in finally keeps later output out of the capture
                // even if a call throws.
                Console.SetOut(old);
            }
            Assert.Equal("echoed" + Environment.NewLine, echo.ToString());
        }

        [Theory]
        [InlineData(REG_TYPE.HKCU)]
        [InlineData(REG_TYPE.HKLM)]
        public void ValueNamesAreUpperCasedInEitherHive(REG_TYPE hive)
        {
            // The third argument true opens the key for writing; the reopen below passes false to
            // read only.
            regedit reg = new regedit("Software\\RMITests", hive, true);
            Assert.True(reg.writeValue("Path", "C:\\data"));
            reg.close();

            regedit back = new regedit("Software\\RMITests", hive, false);
            // A value written as Path reads back under both PATH and path.
            Assert.Equal("C:\\data", back.readValue("PATH"));
            Assert.Equal("C:\\data", back.readValue("path"));
            back.close();
        }

        [Fact]
        public void AReadOnlyOpenOfAMissingKeyReadsNullAndWritesNothing()
        {
            // The Guid suffix makes sure the key does not exist yet.
            regedit reg = new regedit("Software\\RMITests\\Missing" + Guid.NewGuid().ToString("N"), false);
            Assert.Null(reg.readValue("PATH"));
            Assert.False(reg.writeValue("Path", "x"));
            reg.close();
        }
    }
}
