using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EVDELIX.Advantage.DATools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DATools.Tests
{
    /// <summary>
    /// A TruckManager joined to a real list, map and pickers the way MainForm joins them, with
    /// ini.xml loaded and a way to wait for each action to report done.
    /// </summary>
    class Rig
    {
        public ListBox list = new ListBox();
        public googleMaps map = new googleMaps();
        public DateTimePicker low = new DateTimePicker();
        public DateTimePicker high = new DateTimePicker();
        public TruckManager tm;
        public List<string> log = new List<string>();
        private AutoResetEvent done = new AutoResetEvent(false);

        public static string Dir = Path.Combine(Path.GetTempPath(), "datools-tests");
        public static string CacheDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Sample Vendor\\DAT\\";

        public Rig()
        {
            Directory.CreateDirectory(Dir);
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            ErrorSend err = new ErrorSend();
            tm = new TruckManager(ref list, ref map, ref low, ref high, new MainForm(null, ref err));
            tm.OnStatusMessage += (s, e) => { lock (log) log.Add(((StatusEventArgs)e).status); };
            tm.OnActionUpdate += (s, e) => { if (((ActionEventArgs)e).done) done.Set(); };
            // Choosing a truck in the list changes the view, as in MainForm.
            list.SelectedIndexChanged += (s, e) => { if (list.SelectedItem != null) tm.ChangeView(); };
            tm.loadConfigurationFile();
        }

        public void Run(Action action)
        {
            done.Reset();
            action();
            Assert.True(done.WaitOne(30000), "the action never reported done");
        }

        public void Import(string file)
        {
            Run(() => tm.FileAdd(file, false));
        }

        public void Select(string description)
        {
            Run(() => list.SelectedItem = description);
        }

        public bool Logged(string text)
        {
            lock (log) return log.Any(l => l.Contains(text));
        }

        /// <summary>
        /// Writes a datalog of n points 30 s apart; the plow is down for points 8-15, 24-31, ...
        /// and every point carries 0.25 mi, granular 40 lbs at 160 lbs/mi, pre-wet 2 gals at
        /// 8 gal/ton, anti-ice 1 gal at 4 gal/mi, 28 F.
        /// </summary>
        public static string Datalog(string name, string header, int n, DateTime start, params string[] extra)
        {
            List<string> lines = new List<string>() { header, "------------" };
            for (int i = 0; i < n; i++)
            {
                double lat = 44.97 + i * 0.001, lon = -93.26 + i * 0.0005;
                lines.Add(start.AddSeconds(30 * i).ToString("yyyyMMddHHmmss") + ":" + lat + "|" + (lat + 0.0002) + "," + lon + "|" + (lon + 0.0002)
                    + "," + ((i / 8) % 2) + ",0.25,1,40,160,2,8,1,4,28,0");
            }
            lines.AddRange(extra);
            string path = Path.Combine(Dir, name);
            File.WriteAllText(path, String.Join(Environment.NewLine, lines) + Environment.NewLine);
            return path;
        }
    }
}
