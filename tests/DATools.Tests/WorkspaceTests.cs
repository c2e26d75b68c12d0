/*
 * Tests saving, reopening and start-up loading of workspaces through Rig and MainForm.
 * SaveTwoTrucks imports and selects two trucks and then saves them. The tests clear the manager
 * and delete the cache files before reopening, check the message for a missing file, and start a
 * MainForm with a workspace path, pumping UI events until its list fills.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVDELIX.Advantage.DATools;
using Xunit;

namespace DATools.Tests
{
    public class WorkspaceTests
    {
        static DateTime T0 = new DateTime(2026, 12, 1, 8, 0, 0);

        /// <summary>
        /// Selecting 61 and then 62 moves WS1 to its cache before the save, so the save has to read
        /// it back from there.
        /// </summary>
        static string SaveTwoTrucks(Rig r, string name)
        {
            r.Import(Rig.Datalog("ws1.log", "uid=\"WS1\" tid=\"61\"", 30, T0));
            // Starting a day later lets the lower date picker show which truck is in view.
            r.Import(Rig.Datalog("ws2.log", "uid=\"WS2\" tid=\"62\"", 10, T0.AddDays(1)));
            r.Select("Truck #61");
            r.Select("Truck #62");
            string ws = Path.Combine(Rig.Dir, name);
            r.Run(() => r.tm.SaveWorkspace(ws));
            return ws;
        }

        [Fact]
        public void SavedWorkspaceOpensWithEachTrucksRouteAndTheCacheSwitchWorks()
        {
            Rig r = new Rig();
            string ws = SaveTwoTrucks(r, "two.daw");
            r.tm.ClearAll();
            // As on another machine: no cache files.
            File.Delete(Rig.CacheDir + "WS1.dat");
            File.Delete(Rig.CacheDir + "WS2.dat");

            r.Run(() => r.tm.LoadWorkspace(ws));
            Assert.Equal(new[] { "Truck #61", "Truck #62" }, r.list.Items.Cast<string>());
            r.Select("Truck #61");
            Assert.Equal(30, r.tm.Summary.Points);
            // Four lines, as for any 30-point Datalog route.
            Assert.Equal(4, r.map.lines.Count);
            r.Select("Truck #62");
            Assert.Equal(10, r.tm.Summary.Points);
            Assert.Equal(T0.AddDays(1), r.low.Value);
            r.Select("Truck #61");
            Assert.Equal(30, r.tm.Summary.Points);
            // The reopened workspace supplied every truck's points without the deleted cache
            // files.
            Assert.False(r.Logged("No Cache File"));

            // A save that can't read a truck back from its cache leaves the workspace as it was.
            byte[] saved = File.ReadAllBytes(ws);
            File.Delete(Rig.CacheDir + "WS2.dat");
            r.Run(() => r.tm.SaveWorkspace(ws));
            Assert.True(r.Logged("No Cache File"));
            // The file keeps its exact earlier bytes after the failed save.
            Assert.Equal(saved, File.ReadAllBytes(ws));
        }

        [Fact]
        public void OpeningAMissingWorkspaceSaysSo()
        {
            Rig r = new Rig();
            r.Run(() => r.tm.LoadWorkspace(Path.Combine(Rig.Dir, "none.daw")));
            Assert.True(r.Logged("No workspace found"));
        }

        [Fact]
        public void StartLoadsTheConfigAndOpensTheWorkspaceGivenOnTheCommandLine()
        {
            string ws = SaveTwoTrucks(new Rig(), "start.daw");
            ErrorSend err = new ErrorSend();
            using (MainForm form = new MainForm(ws, ref err))
            {
                form.Show();
                ListBox[] lists = null;
                // Pumps UI events for up to 200 × 50 ms = 10 s, until a list holds two trucks with
                // one selected.
                for (int i = 0; i < 200; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                    lists = All(form).OfType<ListBox>().ToArray();
                    if (lists.Any(l => l.Items.Count == 2 && l.SelectedItem != null))
                        break;
                }
                // The config-loaded status shows up as an item in one of the form's lists.
                Assert.Contains(lists, l => l.Items.Cast<object>().Any(o => o.ToString().Contains("Message=Config file loaded")));
                Assert.Contains(lists, l => l.Items.Cast<object>().SequenceEqual(new[] { "Truck #61", "Truck #62" }));
            }
        }

        /// <summary>
        /// Walks the control tree depth first, yielding each child before its descendants.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> All(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control grand in All(child))
                    yield return grand;
            }
        }
    }
}
