/*
 * Tests the report that printer builds and prints, reaching its private toPrint list, index field
 * and print handlers by reflection. The first test calls initReport on a SummaryData and reads the
 * formatted rows back. The second calls BeginPrint once, then calls PrintPage on fresh page
 * graphics until no more pages are asked for, recording where each page starts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using EVDELIX.Advantage.DATools;
using EVDELIX.Advantage.DATools.print;
using Xunit;

namespace DATools.Tests
{
    public class ReportTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Finds the first "row" entry whose cell array starts with the item name and returns its
        /// second cell, the formatted value.
        /// </summary>
        static string Row(List<DSTACK> report, string item)
        {
            return report.Where(d => d.command == "row").Select(d => (string[])d.args[0]).First(a => a[0] == item)[1];
        }

        [Fact]
        public void TotalsAndAveragesCarryTheSummary()
        {
            printer p = new printer();
            // The list is fetched once, so the test depends on initReport refilling this same list
            // object, because it is read again after the second call.
            List<DSTACK> report = (List<DSTACK>)typeof(printer).GetField("toPrint", Private).GetValue(p);
            SummaryData s = new SummaryData();
            p.initReport(s, new Bitmap(10, 10), "n2");
            // With Points at zero the averages come out as 0.00.
            Assert.Equal("0.00", Row(report, "Granular Rate"));
            Assert.Equal("0.00", Row(report, "Groundspeed"));

            // Three points 30 s apart at 160 lbs/mi, 8 gal/ton and 4 gal/mi over 0.75 miles.
            s.Points = 3;
            s.SummaryMain["grandump"] = 120;
            s.SummaryMain["granrate"] = 480;
            s.SummaryMain["pwrate"] = 24;
            s.SummaryMain["aicerate"] = 12;
            s.SummaryMain["miles"] = 0.75;
            p.initReport(s, new Bitmap(10, 10), "n1");
            // With n1 the 0.75 miles show as 0.8. Each rate sum divides by the three points: 480 /
            // 3 = 160, 24 / 3 = 8 and 12 / 3 = 4.
            Assert.Equal("120.0", Row(report, "Granular"));
            Assert.Equal("0.8", Row(report, "Distance"));
            Assert.Equal("160.0", Row(report, "Granular Rate"));
            Assert.Equal("8.0", Row(report, "Pre-Wet Rate"));
            Assert.Equal("4.0", Row(report, "Anti-Ice Rate"));
            // 30.0 matches 0.75 mi over 90 s, which is 0.025 h.
            Assert.Equal("30.0", Row(report, "Groundspeed"));
        }

        [Fact]
        public void PagesCarryOnWithTheTableHeaderRepeatedAndEveryItemPrinted()
        {
            printer p = new printer();
            List<DSTACK> report = (List<DSTACK>)typeof(printer).GetField("toPrint", Private).GetValue(p);
            FieldInfo index = typeof(printer).GetField("index", Private);
            p.initReport(new SummaryData(), new Bitmap(400, 2000), "n2");
            // A second picture as tall as a page follows the first.
            report.Add(new DSTACK("imageBitmap", new object[] { new Bitmap(400, 2000) }));

            // BeginPrint runs once before the first page, as a print job would call it.
            typeof(printer).GetMethod("printer_BeginPrint", Private).Invoke(p, new object[] { null, new PrintEventArgs() });
            // The page leaves 280 units of printable height inside the margins, far less than
            // either 2000-pixel picture.
            Rectangle page = new Rectangle(0, 0, 600, 320);
            Rectangle margins = new Rectangle(20, 20, 560, 280);
            List<int> pageStarts = new List<int>();
            PrintPageEventArgs e;
            do
            {
                // The index before each page is where that page starts in the report list.
                pageStarts.Add((int)index.GetValue(p));
                using (Bitmap bmp = new Bitmap(page.Width, page.Height))
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    e = new PrintPageEventArgs(g, margins, page, null);
                    typeof(printer).GetMethod("printer_PrintPage", Private).Invoke(p, new object[] { null, e });
                }
                // A table broken at a row repeats its header first.
                if (e.HasMorePages && report[(int)index.GetValue(p)].command == "row")
                    Assert.True(p.NewPage);
            } while (e.HasMorePages && pageStarts.Count < 20);

            // The index reaching the list's end means every item was printed.
            Assert.Equal(report.Count, (int)index.GetValue(p));
            Assert.Equal(pageStarts.Count, p.pageNumber);
            // At least one page must start in the middle of a table.
            Assert.Contains(pageStarts, i => report[i].command == "row");
            // Each picture too tall for what is left moves whole onto a page of its own.
            Assert.Equal(new[] { report.Count - 2, report.Count - 1 }, pageStarts.Skip(pageStarts.Count - 2));
        }
    }
}
