/*
 * Builds a landscape report as a list of DSTACK command entries, then prints or previews it
 * through one PrintDocument. initReport fills toPrint with titles, a totals table, an averages
 * table and a closing bitmap. When printing starts, BeginPrint resets fonts, the page count and
 * the replay index. Each PrintPage call then replays entries from the index onward through
 * printStackItem into the inherited drawing methods. An entry that does not fit returns false,
 * which ends the page and asks for another; that same entry is retried first on the next page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Printing;
using System.Drawing;
using System.Windows.Forms;

namespace EVDELIX.Advantage.DATools.print
{
    /// <summary>
    /// Inherits the cursor, margin, font and table state of reportDrawer, and drives it once per
    /// printed page.
    /// </summary>
    class printer : reportDrawer
    {
        private PrintDocument docPrinter = new PrintDocument();
        private PrintDialog printDialog = new PrintDialog();
        /// <summary>
        /// Position in toPrint of the next entry to draw; it survives across PrintPage calls so a
        /// new page resumes where the last one stopped.
        /// </summary>
        private int index = 0;
        /// <summary>
        /// Entries are replayed in list order, so their order is the layout order of the report.
        /// </summary>
        private List<DSTACK> toPrint = new List<DSTACK>();
        public printer()
        {
            // BeginPrint runs once per print or preview pass and PrintPage once per page, so both
            // the preview and the printer replay the same list.
            docPrinter.BeginPrint += new PrintEventHandler(printer_BeginPrint);
            docPrinter.PrintPage += new PrintPageEventHandler(printer_PrintPage);
            docPrinter.DefaultPageSettings.Landscape = true;
            // Binding the dialog to docPrinter means the printer settings chosen in print() apply
            // to this document.
            printDialog.Document = docPrinter;
        }

        /// <summary>
        /// Rebuilds the entry list from the summary; roundTo is the numeric format string used for
        /// every value, and img is drawn last at full printable width or less.
        /// </summary>
        public void initReport(SummaryData s, Bitmap img, string roundTo)
        {

            // Clearing first lets the same printer be reused for a new report without repeating
            // entries.
            toPrint.Clear();

            toPrint.Add(new DSTACK("title", new object[] { "Vehicle Data Logger Report" }));
            toPrint.Add(new DSTACK("title1", new object[] { "Totals" }));
            // The args order must match the casts in printStackItem: border pen, header fill, data
            // fill, striping flag, header texts. Each following row must have at least as many
            // cells as this header, because drawRowSub reads one cell per header column.
            toPrint.Add(new DSTACK("table", new object[] { Pens.Black, Brushes.LightGray, Brushes.LightGray, true, new string[] { "Item", "Value", "Units" } }));

            // process totals

            double gtot = 0;
            // A missing summary key prints as 0 rather than failing, and the same holds for every
            // total below.
            if (s.SummaryMain.ContainsKey("grandump"))
            {
                gtot = s.SummaryMain["grandump"];
            }
            // A row entry carries the cell texts and the font style, in that order.
            toPrint.Add(new DSTACK("row", new object[] {  new string[] { "Granular", gtot.ToString(roundTo), "Lbs" }, 
                                                             FontStyle.Regular }));

            gtot = 0;
            if (s.SummaryMain.ContainsKey("pwdump"))
            {
                gtot = s.SummaryMain["pwdump"];
            }
            toPrint.Add(new DSTACK("row", new object[] {  new string[] { "Pre-Wet", gtot.ToString(roundTo), "Gals" }, 
                                                             FontStyle.Regular }));

            gtot = 0;
            if (s.SummaryMain.ContainsKey("aicedump"))
            {
                gtot = s.SummaryMain["aicedump"];
            }
            toPrint.Add(new DSTACK("row", new object[] {  new string[] { "Anti-Ice", gtot.ToString(roundTo), "Gals" }, 
                                                             FontStyle.Regular }));

            gtot = 0;
            if (s.SummaryMain.ContainsKey("miles"))
            {
                gtot = s.SummaryMain["miles"];
            }
            toPrint.Add(new DSTACK("row", new object[] {  new string[] { "Distance", gtot.ToString(roundTo), "Miles" }, 
                                                             FontStyle.Regular }));

            gtot = 0;
            if (s.SummaryMain.ContainsKey("autodist"))
            {
                gtot = s.SummaryMain["autodist"];
            }
            toPrint.Add(new DSTACK("row", new object[] {  new string[] { "Auto Distance", gtot.ToString(roundTo), "Miles" }, 
                                                             FontStyle.Regular }));

            gtot = 0;
            if (s.SummaryMain.ContainsKey("mandist"))
            {
                gtot = s.SummaryMain["mandist"];
            }
            toPrint.Add(new DSTACK("row", new object[] {  new string[] { "Manual Distance", gtot.ToString(roundTo), "Miles" }, 
                                                             FontStyle.Regular }));

            gtot = 0;
            if (s.SummaryMain.ContainsKey("pwdist"))
            {
                gtot = s.SummaryMain["pwdist"];
            }
            toPrint.Add(new DSTACK("row", new object[] {  new string[] { "Pre-Wet Distance", gtot.ToString(roundTo), "Miles" }, 
                                                             FontStyle.Regular }));

            gtot = 0;
            if (s.SummaryMain.ContainsKey("aicedist"))
            {
                gtot = s.SummaryMain["aicedist"];
            }
            toPrint.Add(new DSTACK("row", new object[] {  new string[] { "Anti-Ice Distance", gtot.ToString(roundTo), "Miles" }, 
                                                             FontStyle.Regular }));
            // end process totals


            toPrint.Add(new DSTACK("newline", null));


            toPrint.Add(new DSTACK("title1", new object[] { "Averages" }));
            toPrint.Add(new DSTACK("table", new object[] { Pens.Black, Brushes.LightGray, Brushes.LightGray, true, new string[] { "Item", "Value", "Units" } }));

            // process averages: the summary holds the rates summed over its points; with no
            // points an average stays zero


            double gavg = 0;
            // The point count is checked so that an empty summary shows 0 instead of dividing by
            // zero.
            if (s.SummaryMain.ContainsKey("granrate") && s.Points > 0)
            {
                gavg = s.SummaryMain["granrate"] / s.Points;
            }
            toPrint.Add(new DSTACK("row", new object[] {  new string[] { "Granular Rate", gavg.ToString(roundTo), "Lbs/Mi" }, 
                                                             FontStyle.Regular }));
            gavg = 0;
            if (s.SummaryMain.ContainsKey("pwrate") && s.Points > 0)
            {
                gavg = s.SummaryMain["pwrate"] / s.Points;
            }
            toPrint.Add(new DSTACK("row", new object[] {  new string[] { "Pre-Wet Rate", gavg.ToString(roundTo), "Gal/Ton" }, 
                                                             FontStyle.Regular }));
            gavg = 0;
            if (s.SummaryMain.ContainsKey("aicerate") && s.Points > 0)
            {
                gavg = s.SummaryMain["aicerate"] / s.Points;
            }
            toPrint.Add(new DSTACK("row", new object[] {  new string[] { "Anti-Ice Rate", gavg.ToString(roundTo), "Gal/Mi" }, 
                                                             FontStyle.Regular }));
            gavg = 0;
            if (s.SummaryMain.ContainsKey("miles") && s.Points > 0)
            {
                // Average speed is miles over logged hours; for example 30 miles over 1800 points
                // 2 seconds apart is 3600 seconds, 1 hour, giving 30 MPH. Zero spacing gives
                // infinity or NaN.
                gavg = s.SummaryMain["miles"] / ((Convert.ToDouble(s.Points * s.TimeBetweenPoints)) / 3600);
            }
            toPrint.Add(new DSTACK("row", new object[] {  new string[] { "Groundspeed", gavg.ToString(roundTo), "MPH" }, 
                                                             FontStyle.Regular }));



            // end of averages


            toPrint.Add(new DSTACK("imageBitmap", new object[] { img }));
        }

        /// <summary>
        /// Reset here so that a second pass, such as printing after a preview, starts again at page
        /// 1 and at the first entry with fresh fonts.
        /// </summary>
        void printer_BeginPrint(object sender, PrintEventArgs e)
        {
            initFonts("Arial", 12);
            initFontColors(Brushes.Black, Brushes.DarkGray, Brushes.Black, Brushes.Black, Brushes.Black);
            initPadding(0, 0, 0, 0, 0);
            // newPage increments this before drawing, so the first page is numbered 1.
            pageNumber = 0;
            index = 0;
            NewPage = false;
        }

        /// <summary>
        /// Draws as many entries as fit on one page, then either asks for another page or draws the
        /// final footer.
        /// </summary>
        void printer_PrintPage(object sender, PrintPageEventArgs e)
        {
            // The graphics context is set first, because useFooter measures text with it.
            g = e.Graphics;
            // Must come before initSize: useFooter sets useF, so initSize keeps the footer height
            // instead of zeroing it.
            this.useFooter();

            m.top = e.MarginBounds.Top;
            // Stores the distance from the bottom margin to the page edge; for example a page
            // height of 850 with a margin bottom of 750 gives 100.
            m.bot = e.PageBounds.Height - e.MarginBounds.Bottom;
            m.left = e.MarginBounds.Left;
            m.right = e.PageBounds.Width - e.MarginBounds.Right;
            // Page bounds are passed as height then width, matching initSize(y, x).
            initSize(e.PageBounds.Height, e.PageBounds.Width);
            newPage();

            // Index is advanced only after an entry is drawn, so a refused entry is kept for the
            // next page.
            while (index < toPrint.Count)
            {
                // On a false result the drawer has already drawn this page's footer, so the page
                // is just closed.
                if (!printStackItem(toPrint[index]))
                {
                    e.HasMorePages = true;
                    return;
                }
                index++;
            }

            // Reached only when every entry fits, so this draws the footer of the last page.
            finalizeDocument();
        }

        /// <summary>
        /// Dispatches one entry by its command name, casting args to the types each drawing method
        /// expects; a mismatched arg type throws an InvalidCastException. The result is true when
        /// the entry was drawn and false when it needs a new page.
        /// </summary>
        public bool printStackItem(DSTACK t)
        {
            switch (t.command)
            {
                case "title":
                    return drawTitle((string)t.args[0]);
                case "title1":
                    return drawTitle1((string)t.args[0]);
                case "title2":
                    return drawTitle2((string)t.args[0]);
                case "string":
                   return drawString((string)t.args[0], (FontStyle)t.args[1]);
                // Tab and newline only move the cursor, so they never force a page break.
                case "tab":
                    StringTab();
                    break;
                case "newline":
                    StringNewline();
                    break;
                case "imageBitmap":
                    return drawImage((Bitmap)t.args[0]);
                case "table":
                    return initTable((Pen)t.args[0], (Brush)t.args[1], (Brush)t.args[2], (bool)t.args[3], (string[])t.args[4]);
                case "row":
                    return drawRow((string[])t.args[0], (FontStyle)t.args[1]);
                case "imageHTML":
                    return this.drawHTMLImage((System.Windows.Forms.WebBrowser)t.args[0]);
            }
            // Unknown commands are skipped by reporting success.
            return true;
        }

        public void printPreview()
        {
            // The dialog is disposed on return; opening it triggers BeginPrint and PrintPage for
            // docPrinter.
            using (CoolPrintPreview.CoolPrintPreviewDialog printPreviewDialog = new CoolPrintPreview.CoolPrintPreviewDialog())
            {
                printPreviewDialog.Document = docPrinter;
                printPreviewDialog.Size = new Size(800, 600);
                printPreviewDialog.ShowDialog();
            }
        }

        public void print()
        {
            // Nothing is printed unless the user confirms with OK.
            DialogResult result = printDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                docPrinter.Print();
            }
        }
    }
}
