/*
 * Drives TruckManager end to end through Rig. Each test builds a new Rig, writes datalogs with
 * Rig.Datalog, imports them and selects trucks through the list, waiting for each action to report
 * done. It then checks the list entries, the status log, the map's lines and markers, the date
 * pickers, the summary sums, the cache files and the CSV export. Because Rig's logs all use 0.25
 * mi, 40 lbs granular and 1 gal anti-ice per point, most expected sums are a point count times
 * those figures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EVDELIX.Advantage.DATools;
using Xunit;

namespace DATools.Tests
{
    public class TruckTests
    {
        /// <summary>
        /// Datalog spaces its points 30 s apart starting from this time.
        /// </summary>
        static DateTime T0 = new DateTime(2026, 12, 1, 8, 0, 0);

        [Fact]
        public void ImportAddsOneTruckAUidAndASecondFileAppends()
        {
            Rig r = new Rig();
            r.Import(Rig.Datalog("imp1.log", "uid=\"IMP1\" tid=\"41\" ts=\"30\" AUX1=\"Spinner\"", 30, T0));
            // The same uid appends to the first truck, so there is one list entry named from tid,
            // and 30 + 10 = 40 points.
            r.Import(Rig.Datalog("imp2.log", "uid=\"IMP1\" tid=\"41\" ts=\"30\"", 10, T0.AddHours(1)));

            Assert.Equal(new[] { "Truck #41" }, r.list.Items.Cast<string>());
            // The cache file is named after the uid.
            Assert.True(File.Exists(Rig.CacheDir + "IMP1.dat"));
            Assert.True(r.Logged("File successfully imported for truck IMP1"));
            Assert.Contains(r.tm.TemplateData, t => t.name == "Spinner");
            r.Select("Truck #41");
            Assert.Equal(40, r.tm.Summary.Points);
        }

        [Fact]
        public void HarmlessMistakesGiveTheirMessageAndTheRestImports()
        {
            Rig r = new Rig();
            File.WriteAllText(Path.Combine(Rig.Dir, "notalog.txt"), "x");
            r.Import(Path.Combine(Rig.Dir, "notalog.txt"));
            Assert.True(r.Logged("Unsupported datalog type"));

            r.log.Clear();
            // The separator here is shorter than the one Datalog writes, and the file is rejected
            // as unsupported.
            File.WriteAllText(Path.Combine(Rig.Dir, "nodash.log"), "uid=\"ND1\" tid=\"55\"" + Environment.NewLine + "---" + Environment.NewLine);
            r.Import(Path.Combine(Rig.Dir, "nodash.log"));
            Assert.True(r.Logged("Unsupported datalog type"));

            // A header without a uid cannot be parsed.
            r.Import(Rig.Datalog("nouid.log", "tid=\"56\"", 3, T0));
            Assert.True(r.Logged("Unable to parse header"));

            // The three extra lines have a non-numeric distance, too few fields, and a latitude
            // with three parts. Each is skipped while the five good points still import.
            r.Import(Rig.Datalog("bad.log", "uid=\"BAD1\" tid=\"42\"", 5, T0,
                "20261201090000:44.9|44.9,-93.2|-93.2,0,abc,1,40,160,2,8,1,4,28,0",
                "20261201090030:44.9|44.9,-93.2|-93.2,0,0.25",
                "20261201090100:44.9|44.9|44.8,-93.2|-93.2,0,0.25,1,40,160,2,8,1,4,28,0"));
            Assert.Equal(3, r.log.Count(l => l.Contains("Skipping Data Point")));
            Assert.Equal(new[] { "Truck #42" }, r.list.Items.Cast<string>());
            r.Select("Truck #42");
            Assert.Equal(5, r.tm.Summary.Points);
        }

        [Fact]
        public void ChoosingATruckDrawsItsRouteMarkersDatesAndSums()
        {
            Rig r = new Rig();
            // The dates read month first under a day-first culture too.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-GB");
            try
            {
                r.Import(Rig.Datalog("view.log", "uid=\"VIEW1\" tid=\"43\"", 30, T0));
                r.Select("Truck #43");
            }
            finally
            {
                // Clearing the default culture keeps en-GB out of later tests.
                CultureInfo.DefaultThreadCurrentCulture = null;
            }

            // The plow is down for points 8-15 and 24-29: four lines, blue and red in turn.
            Assert.Equal(new[] { 0x660000FF, 0x66FF0000, 0x660000FF, 0x66FF0000 }, r.map.lines.Select(l => l.color.ToArgb()));
            // 16, 16, 16 and 12 are twice the 8, 8, 8 and 6 points in each run, since every
            // point's position field holds two coordinate pairs.
            Assert.Equal(new[] { 16, 16, 16, 12 }, r.map.lines.Select(l => l.points.Count));
            // 30 points and at most 10 markers: the first point, then every third.
            Assert.Equal(11, r.map.markers.Count);
            Assert.True(r.map.markers[0].first);
            Assert.Equal(1, r.map.markers.Count(m => m.first));
            // The marker text holds the truck name and then name|value pairs separated by
            // semicolons, with the date in month-first form.
            Assert.StartsWith("Truck #43;Timestamp|12/01/2026 08:00;", r.map.markers[0].info);

            Assert.Equal(T0, r.low.Value);
            // The last point is at 08:14:30 and the upper picker reads 08:14, so the seconds are
            // not kept.
            Assert.Equal(T0.AddMinutes(14), r.high.Value);
            Dictionary<string, double> sum = r.tm.Summary.SummaryMain;
            // 30 points × 0.25 mi = 7.5. Every point is flagged auto, so all of it is auto
            // distance and none is manual. Granular is 30 × 40 = 1200 and anti-ice 30 × 1 = 30.
            Assert.Equal(7.5, sum["miles"], 6);
            Assert.Equal(7.5, sum["autodist"], 6);
            Assert.Equal(0, sum["mandist"], 6);
            Assert.Equal(1200, sum["grandump"], 6);
            Assert.Equal(30, sum["aicedump"], 6);
            Assert.Equal(7.5, sum["pwdist"], 6);
        }

        [Fact]
        public void FilterNarrowsWhatIsDrawnSummedAndExported()
        {
            Rig r = new Rig();
            r.Import(Rig.Datalog("filter.log", "uid=\"FIL1\" tid=\"44\"", 30, T0));
            r.Select("Truck #44");

            // From 08:02 up to, not including, 08:05: points 4 to 9.
            r.Run(() => r.tm.Filter(T0.AddMinutes(2), T0.AddMinutes(5)));
            // 6 points × 0.25 mi = 1.5 mi.
            Assert.Equal(6, r.tm.Summary.Points);
            Assert.Equal(1.5, r.tm.Summary.SummaryMain["miles"], 6);

            string csv = Path.Combine(Rig.Dir, "filter.csv");
            r.Run(() => r.tm.TruckExport(csv));
            string[] lines = File.ReadAllLines(csv);
            // A header plus one line for each of the 6 filtered points: the export writes only the
            // filtered set.
            Assert.Equal(7, lines.Length);
            Assert.Equal("Timestamp,Latitude,Longitude,Plow Down,Distance,Auto,Granular,Granular Rate,Pre-Wet,Pre-Wet Rate,Anti-Ice,Anti-Ice Rate,Air Temp,AUX1", lines[0]);
            // Point 4 is at 08:02, with latitude 44.97 + 0.004. The 0 and 1 flags print as False
            // and True, and the trailing 0 fills the AUX1 column.
            Assert.Equal("20261201080200,44.974|44.9742,-93.258|-93.2578,False,0.25,True,40,160,2,8,1,4,28,False", lines[1]);

            // Clearing the filter brings back all 30 points.
            r.Run(r.tm.ClearFilter);
            Assert.Equal(30, r.tm.Summary.Points);
        }

        [Fact]
        public void DeleteSelectsTheNextTruckAndDeletingTheLastClearsAll()
        {
            Rig r = new Rig();
            r.Import(Rig.Datalog("del1.log", "uid=\"DEL1\" tid=\"45\"", 30, T0));
            r.Import(Rig.Datalog("del2.log", "uid=\"DEL2\" tid=\"46\"", 10, T0));
            r.Select("Truck #45");

            // Deleting the selected truck moves the selection to the next one, and its 10 points
            // become the summary.
            r.Run(r.tm.TruckDelete);
            Assert.Equal(new[] { "Truck #46" }, r.list.Items.Cast<string>());
            Assert.Equal(10, r.tm.Summary.Points);

            // Deleting the last truck empties the list and the map and zeroes the summary.
            r.tm.TruckDelete();
            Assert.Empty(r.list.Items);
            Assert.Empty(r.map.lines);
            Assert.Empty(r.map.markers);
            Assert.Equal(0, r.tm.Summary.Points);
            Assert.Equal(0, r.tm.Summary.SummaryMain["miles"]);
        }

        [Fact]
        public void ASecondFileForACachedTruckKeepsItsFirstPoints()
        {
            Rig r = new Rig();
            r.Import(Rig.Datalog("cache1.log", "uid=\"CAC1\" tid=\"47\"", 30, T0));
            r.Import(Rig.Datalog("cache2.log", "uid=\"CAC2\" tid=\"48\"", 10, T0));
            r.Select("Truck #47");
            r.Select("Truck #48");
            // Selecting another truck moves the first one to its cache file.
            Assert.True(r.Logged("Switched CAC1 to cache"));

            r.Import(Rig.Datalog("cache1b.log", "uid=\"CAC1\" tid=\"47\"", 10, T0.AddHours(1)));
            r.Select("Truck #47");
            Assert.Equal(40, r.tm.Summary.Points);
            r.Select("Truck #48");
            r.Select("Truck #47");
            // Reading truck 47 back from its cache still gives 40 points, so the appended file
            // reached the cache too.
            Assert.Equal(40, r.tm.Summary.Points);
        }

        [Fact]
        public void BubblesShowTheChosenFieldsTotalsAndAverages()
        {
            Rig r = new Rig();
            r.Import(Rig.Datalog("bubble.log", "uid=\"BUB1\" tid=\"49\"", 6, T0));
            // The first name list gives per-point fields and the second gives running totals and
            // averages.
            r.tm.SetConfig("n2", 2, 10, true, new List<string> { "Air Temp", "Anti-Ice Rate" }, new List<string> { "Distance", "Granular Rate" });
            r.Select("Truck #49");

            // Markers on points 0, 2 and 5.
            Assert.Equal(3, r.map.markers.Count);
            // The fields appear in a fixed order, Anti-Ice Rate before Air Temp, not in the order
            // they were listed.
            Assert.Equal("Truck #49;Timestamp|12/01/2026 08:00;Anti-Ice Rate|4.00 gal/mi;Air Temp|28.00 F;", r.map.markers[0].info);
            // The second marker is on point 2, and the total covers points 0 to 2: 3 × 0.25 = 0.75
            // mi.
            Assert.Equal("Truck #49;Timestamp|12/01/2026 08:01;Total Distance|0.75 mi;Avg Granular Rate|160.00 lbs/mi;Anti-Ice Rate|4.00 gal/mi;Air Temp|28.00 F;", r.map.markers[1].info);
            Assert.Contains("Avg Granular Rate|160.00 lbs/mi;", r.map.markers[2].info);

            // A marker on every point: the first one's average is its own rate. The names left
            // out of this call leave the bubbles.
            r.tm.SetConfig("n1", 100, 10, true, new List<string>(), new List<string> { "Granular Rate" });
            r.Run(r.tm.RefreshDataSet);
            Assert.Equal(6, r.map.markers.Count);
            // The n1 format now gives one decimal.
            Assert.Equal("Truck #49;Timestamp|12/01/2026 08:00;Avg Granular Rate|160.0 lbs/mi;", r.map.markers[0].info);
            Assert.DoesNotContain("Total Distance", r.map.markers[1].info);
        }

        [Fact]
        public void WithTheCacheOffNoCacheFileIsWrittenAndTrucksStayInMemory()
        {
            Rig r = new Rig();
            r.Import(Rig.Datalog("cached.log", "uid=\"NOC0\" tid=\"53\"", 20, T0));
            r.Import(Rig.Datalog("nocache2.log", "uid=\"NOC2\" tid=\"51\"", 10, T0));
            r.Select("Truck #53");
            r.Select("Truck #51");
            // Passing false as the fourth argument turns the cache off. NOC1.dat is deleted before
            // the import so its absence afterwards shows that nothing was written.
            r.tm.SetConfig("n2", 10, 10, false, new List<string>(), new List<string>());
            File.Delete(Rig.CacheDir + "NOC1.dat");
            r.Import(Rig.Datalog("nocache1.log", "uid=\"NOC1\" tid=\"50\"", 30, T0));
            Assert.False(File.Exists(Rig.CacheDir + "NOC1.dat"));

            r.Select("Truck #50");
            r.Select("Truck #51");
            r.Select("Truck #50");
            Assert.Equal(30, r.tm.Summary.Points);
            // With the cache off, switching trucks logs no move to cache.
            Assert.False(r.Logged("Switched NOC1 to cache"));
            Assert.False(r.Logged("Switched NOC2 to cache"));
            // A truck switched to its cache while it was on still reads back.
            r.Select("Truck #53");
            Assert.Equal(20, r.tm.Summary.Points);
        }

        [Fact]
        public void CancelStopsTheRunningImport()
        {
            Rig r = new Rig();
            string big = Rig.Datalog("big.log", "uid=\"CAN1\" tid=\"52\"", 40000, T0);
            // 40000 points keep the import running past the 100 ms wait before it is cancelled.
            r.tm.FileAdd(big, false);
            System.Threading.Thread.Sleep(100);
            r.tm.CancelCurrentAction();
            System.Threading.Thread.Sleep(2000);
            // After the wait the cancelled truck is not listed and no success message was logged.
            Assert.Empty(r.list.Items);
            Assert.False(r.Logged("imported for truck CAN1"));
        }
    }
}
