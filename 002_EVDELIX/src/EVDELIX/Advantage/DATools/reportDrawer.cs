/*
 * Lays out a report on a Graphics surface by moving a cursor down the page between margins:
 * titles, wrapped text, tables whose rows have equal-width columns, images and a footer with the
 * page number. Each drawing method first measures the height it needs and asks needsNewPage. If
 * that height would cross the footer area, needsNewPage draws the footer and the method returns
 * false without drawing, so the caller must start a new page and retry. Callers must set the fonts
 * and colors, then g, useFooter, initSize and newPage, before any drawing. The current table, the
 * TableEven stripe state and the NewPage flag persist between calls.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices.ComTypes;
using EVDELIX.Advantage.DATools.print;

namespace EVDELIX.Advantage.DATools
{
    public class reportDrawer
    {

        /*
         * VARIABLES
        */
        private struct DIM//these are 'cursor variables'
        {
            /// <summary>
            /// Horizontal cursor; text and cells are drawn starting here.
            /// </summary>
            public int curX;
            /// <summary>
            /// Vertical cursor; each drawn element moves it down.
            /// </summary>
            public int curY;
            /// <summary>
            /// Page width, the right edge that m.right is measured back from.
            /// </summary>
            public int maxX;
            /// <summary>
            /// Page height, the bottom edge that m.bot and footer are measured back from.
            /// </summary>
            public int maxY;
            /// <summary>
            /// Height reserved above the bottom margin for the footer; zero when no footer is used.
            /// </summary>
            public int footer;
        }

        /// <summary>
        /// Settings of the table being drawn, kept so that later rows and a repeated header use the
        /// same columns.
        /// </summary>
        private struct TABLE
        {
            public Pen TableBorder;
            public Brush HeaderFill;
            public Brush DataFill;
            public bool evenOdd;
            /// <summary>
            /// Column count taken from the header text count.
            /// </summary>
            public int Cols;
            /// <summary>
            /// Equal width for every column, in the same units as the page bounds.
            /// </summary>
            public int ColsWidth;
            public string[] text;
        }

        private RFONT title;//title font
        private RFONT footer;
        private RFONT regular;//regular text font
        private RFONT title1;
        private RFONT title2;
        private DIM dimensions = new DIM();//current drawing position

        /// <summary>
        /// Page margins; each is a distance from its own page edge, not a coordinate.
        /// </summary>
        public MARGIN m = new MARGIN(0, 0, 0, 0);

        /// <summary>
        /// Target surface for all drawing and measuring; it must be set before any call that
        /// measures text.
        /// </summary>
        public Graphics g;

        private TABLE table = new TABLE();

        /// <summary>
        /// Once useFooter has set this, initSize keeps the footer height.
        /// </summary>
        private bool useF;

        public int pageNumber;

        /// <summary>
        /// Stripe state for table rows; it flips after each drawn row and is cleared by drawString
        /// and by a page break.
        /// </summary>
        private bool TableEven;

        /// <summary>
        /// Shared by rows and images: it records that the last attempt overflowed, so the next
        /// attempt redraws the table header or forces the image onto the page.
        /// </summary>
        public bool NewPage = false;
        
        /*
         * FUNCTIONS: Initializers
        */
        public void initSize(int y, int x)
        {//set maximum size for the device you are drawing to.
            dimensions.maxX = x;
            dimensions.maxY = y;

            dimensions.curX = 0;
            dimensions.curY = 0;

            // Without a footer the whole area down to the bottom margin is usable.
            if (!useF)
            {
                dimensions.footer = 0;
            }
        }

        public void initFonts(string fontName, float baseSize)
        {//start fonts for this clss
            // All fonts derive from one base size; for example a base of 12 gives 10 for the
            // footer, 27 for titles and 20 for both sub-title levels.
            regular = new RFONT(new Font(fontName, baseSize, FontStyle.Regular, GraphicsUnit.Point, 0));
            footer = new RFONT(new Font(fontName, baseSize - 2, FontStyle.Regular, GraphicsUnit.Point, 0));
            title = new RFONT(new Font(fontName, baseSize + 15, FontStyle.Bold, GraphicsUnit.Point, 0));
            title1 = new RFONT(new Font(fontName, baseSize + 8, FontStyle.Bold, GraphicsUnit.Point, 0));
            title2 = new RFONT(new Font(fontName, baseSize + 8, FontStyle.Underline, GraphicsUnit.Point, 0));
        }

        public void initPadding(int r, int f, int t, int t1, int t2)
        {//start amount of padding for each
            regular.paddingTB = r;
            footer.paddingTB = f;
            title.paddingTB = t;
            title1.paddingTB = t1;
            title2.paddingTB = t2;

        }

        public void initFontColors(Brush r, Brush f, Brush t, Brush t1, Brush t2)
        {//initial colors for each fontr
            regular.b = r;
            footer.b = f;
            title.b = t;
            title1.b = t1;
            title2.b = t2;
        }

        /*
         * FUNCTIONS: Page operation
        */

        public void newRow()
        {//call when you want to get to a new line.
            StringNewline();
        }

        public void newPage()
        {//start drawing at the new page
            // Margins may be fractional and are truncated to whole units for the cursor.
            this.dimensions.curX = (int)m.left;
            this.dimensions.curY = (int)m.top;
            pageNumber++;
        }

        public void finalizeDocument()
        {//draw footer if need be for end of page.
            // Moves the cursor to the top of the footer area; for example maxY 850, footer 45 and
            // bot 100 put the line at 705.
            dimensions.curY = dimensions.maxY - dimensions.footer - (int)m.bot;
            drawFooter();
        }

        public void useFooter()
        {
            // Reserves one footer-font line plus 25 for the rule and page label. It needs g and
            // the fonts set first. "AAA" serves only to measure the line height.
            dimensions.footer = (int)g.MeasureString("AAA", footer.f).Height + 25;
            useF = true;
        }

        /*
         * FUNCITONS: Text drawing
        */

        public bool drawTitle(string text)
        {//draw specific text elements
            dimensions.curX = (int)m.left;

            // One line height times the estimated row count gives the space that must remain
            // before the footer area.
            int neededH = calculateTextHeight(text, title.f);
            int neededLines = rowsNeeded(text, title.f);
            int needed = neededH * neededLines;

            if (this.needsNewPage(needed))
            {
                return false;
            }
            drawStringML(text, title.f);
            // drawStringML leaves curY on the last wrapped line, and the unwrapped string measures
            // as one line, so this moves just below the title.
            dimensions.curY += (int)g.MeasureString(text, title.f).Height;
            dimensions.curX = (int)m.left;

            return true;
        }//draw title text

        public bool drawTitle1(string text)
        {//draw secondary text elements

            // Like drawTitle but with the second title font.
            dimensions.curX = (int)m.left;

            int neededH = calculateTextHeight(text, title1.f);
            int neededLines = rowsNeeded(text, title1.f);
            int needed = neededH * neededLines;

            if (this.needsNewPage(needed))
            {
                return false;
            }
            drawStringML(text, title1.f);
            dimensions.curY += (int)g.MeasureString(text, title1.f).Height;
            dimensions.curX = (int)m.left;

            return true;
        }

        public bool drawTitle2(string text)
        {//draw tertiary text elements

            // Like drawTitle but with the underlined third title font.
            dimensions.curX = (int)m.left;

            int neededH = calculateTextHeight(text, title2.f);
            int neededLines = rowsNeeded(text, title2.f);
            int needed = neededH * neededLines;

            if (this.needsNewPage(needed))
            {
                return false;
            }
            drawStringML(text, title2.f);
            dimensions.curY += (int)g.MeasureString(text, title2.f).Height;
            dimensions.curX = (int)m.left;

            return true;
        }
        public void StringTab()
        {
            // Moves right by the width of one tab character in the regular font, with no wrap or
            // page check.
            dimensions.curX += (int)g.MeasureString("\t", regular.f).Width;
        }
        public void StringNewline()
        {
            dimensions.curX = (int)m.left;
            // Moves down one regular-font line height.
            dimensions.curY += (int)g.MeasureString("AAA", regular.f).Height;
        }

        /// <summary>
        /// Unlike the titles it leaves curY on the text line and curX after the text, so following
        /// strings continue on the same line; it returns false only when the text would cross the
        /// footer area.
        /// </summary>
        public bool drawString(string text, FontStyle f)
        {//draw computed secondary text element

            // A fresh font is built only to apply the requested style to the regular family and
            // size, and released once the text is drawn.
            using (Font tempF = new Font(regular.f.FontFamily, regular.f.Size, f, GraphicsUnit.Point, 0))
            {

                int neededH = calculateTextHeight(text, tempF);
                int neededLines = rowsNeeded(text, tempF);
                int needed = neededH * neededLines;
                if (this.needsNewPage(needed))
                {
                    return false;//need a new page for this data
                }
                // Any plain text ends the stripe sequence, so the next table row drawn is
                // unshaded.
                TableEven = false;
                drawStringML(text, tempF);//draw text

                return true;
            }
        }

        public bool initTable(Pen border, Brush fillTitle, Brush fillData, bool evenOdd, string[] text)
        {//specify properties about the table you are drawing, so the entire table is printed if possible.
            table.TableBorder = border;
            table.HeaderFill = fillTitle;
            table.DataFill = fillData;
            table.evenOdd = evenOdd;
            table.Cols = text.Length;
            // The printable width is split evenly and rounded down; for example 1100 minus margins
            // of 100 and 100 over 3 headers gives 300. The header array must not be empty.
            table.ColsWidth = (int)Math.Floor((double)((dimensions.maxX - m.left - m.right) / table.Cols));
            table.text = text;

            // Stores the table before drawing its header, so a refused header leaves the settings
            // in place for the retry on the next page.
            return drawTableCols();
        }

        /// <summary>
        /// Draws the header row in bold with the header fill; drawRow also calls it to repeat the
        /// header after a page break.
        /// </summary>
        public bool drawTableCols()
        {//draw table columns

            Font tempF = new Font(regular.f.FontFamily, regular.f.Size, FontStyle.Bold, GraphicsUnit.Point, 0);

            int rowsNeeded = 0;

            foreach (string t in table.text)
            {
                SizeF sizeNeeded = g.MeasureString(t, tempF);
                // Estimates wrapped lines as text width plus 6 padding over the column width,
                // rounded up; a header 450 wide in a 300 column gives ceil(456 / 300) = 2.
                int neededRows = (int)Math.Ceiling((double)(sizeNeeded.Width + 6) / this.table.ColsWidth);

                if (neededRows > rowsNeeded)
                {
                    rowsNeeded = neededRows;
                }
            }

            {

                // The tallest header decides the row height; for example 2 lines of height 19
                // gives 2 * 19 + 6 = 44.
                int needed = rowsNeeded * (int)g.MeasureString("AAA", tempF).Height + 6;//add some padding

                if (this.needsNewPage(needed))
                {
                    TableEven = false;
                    tempF.Dispose();
                    return false;
                }
                drawRowSub(table.text, tempF, table.HeaderFill, true, needed);
                tempF.Dispose();
                return true;
            }
        }

        /// <summary>
        /// Draws one row across all table.Cols columns at curY: a border, an inset fill when even
        /// is true, then each cell text word-wrapped inside its cell. It then moves the cursor down
        /// by needed.
        /// </summary>
        private void drawRowSub(string[] text, Font f, Brush b, bool even, int needed)
        {
            dimensions.curX = (int)m.left;
            for (int i = 0; i < table.Cols; i++)
            {
                if (i != 0)
                {
                    // Columns sit side by side, each ColsWidth to the right of the one before.
                    dimensions.curX += table.ColsWidth;
                }
                g.DrawRectangle(table.TableBorder, new Rectangle(dimensions.curX, dimensions.curY, table.ColsWidth, needed));//draw cell
                if (even)
                {
                    // The header passes its brush, striped rows the data brush.
                    g.FillRectangle(b, new Rectangle(dimensions.curX + 1, dimensions.curY + 1, table.ColsWidth - 2, needed - 2));
                }

                string[] items = text[i].Split(' ');
                int textY = dimensions.curY + 5;
                string linetext = "";
                foreach (string item in items)
                {
                    string templinetext = linetext + item + " ";
                    SizeF templinetextsize = g.MeasureString(templinetext, f);
                    // A line is broken before the word that would take it within 6 of the cell
                    // width, so text keeps 3 of padding on each side.
                    if ((int)templinetextsize.Width >= this.table.ColsWidth - 6)// subtract the section padding
                    {
                        g.DrawString(linetext, f, this.regular.b, new Point(dimensions.curX + 3, textY));// 3 is for padding
                        textY += (int)g.MeasureString(linetext, f).Height;
                        linetext = "";
                    }

                    linetext = linetext + item + " ";
                }
                if (linetext != "")
                {
                    g.DrawString(linetext, f, this.regular.b, new Point(dimensions.curX + 3, textY));// 3 is for padding
                }
            }

            dimensions.curX = (int)m.left;
            dimensions.curY += needed;
        }



        public bool drawRow(string[] text, FontStyle f)
        {//add a row to the table we had previously iniialized
            // The previous row overflowed, so this row starts a new page and the header is
            // repeated above it.
            if (NewPage)
            {
                NewPage = false;
                drawTableCols();
            }
            
            
            Font tempF = new Font(regular.f.FontFamily, regular.f.Size, f, GraphicsUnit.Point, 0);


            int rowsNeeded = 0;

            foreach (string t in text)
            {
                SizeF sizeNeeded = g.MeasureString(t, tempF);
                int neededRows = (int)Math.Ceiling((double)(sizeNeeded.Width + 6) / this.table.ColsWidth);

                if (neededRows > rowsNeeded)
                {
                    rowsNeeded = neededRows;
                    //if rowsNeeded is N, then the text does not fit on one line in it's cell.
                }
            }
            {

                int needed = rowsNeeded * (int)g.MeasureString("AAA", tempF).Height + 6;//add some padding for display

                // On overflow the stripes restart and NewPage asks the next attempt to redraw the
                // header first.
                if (this.needsNewPage(needed))
                {
                    TableEven = false;
                    NewPage = true;
                    tempF.Dispose();
                    return false;
                }
                // A row is shaded only when the table is striped and the stripe state is set, so
                // shading alternates, with the first shaded row depending on the state carried in.
                drawRowSub(text, tempF, table.DataFill, TableEven && table.evenOdd, needed);
                tempF.Dispose();
                // Alternates shading between rows of one table, when the table is striped.
                TableEven = !TableEven;
                return true;
            }
        }

        /// <summary>
        /// Draws t word by word starting at curX, breaking before a word that would pass the right
        /// margin and restarting the next line at the left margin. It leaves curY on the last line
        /// and curX just after its text.
        /// </summary>
        private void drawStringML(string t, Font f)
        {
            string[] al = t.Split(' ');
            string tl = "";
            string temp = "";
            foreach (string item in al)
            {
                temp = tl + item + " ";
                if (dimensions.curX + (int)g.MeasureString(temp, f).Width > dimensions.maxX - m.right)
                {
                    g.DrawString(tl, f, regular.b, new Point(dimensions.curX, dimensions.curY));
                    tl = "";
                    dimensions.curX = (int)m.left;
                    dimensions.curY += (int)g.MeasureString(item, f).Height;
                } 
                    tl += item + " ";
            }

            if (tl != "")
            {
                g.DrawString(tl, f, regular.b, new Point(dimensions.curX, dimensions.curY));
                dimensions.curX += (int)g.MeasureString(tl, f).Width;
            }
        }

        /// <summary>
        /// Counts lines by adding word widths, without spaces, from the current cursor. For
        /// example, curX 100, words 400, 400 and 300 wide, and a limit of 1000 reach 500, then 900,
        /// then 1200, which wraps, giving 2 rows.
        /// </summary>
        private int rowsNeeded(string t, Font f)
        {//calculate rows needed for automatically multi line strings
            int rows = 1;
            string[] al = t.Split(' ');
            int taken = 0;
            int curX = dimensions.curX;
            int curY = dimensions.curY;
            foreach (string item in al)
            {
                SizeF p = g.MeasureString(item, f);
                taken = (int)p.Width;
                curX += taken;

                if (curX > dimensions.maxX - m.right)
                {
                    curX = (int)m.left;
                    curY += (int)g.MeasureString(item, f).Height;
                    rows++;//extend cell by one row
                }
            }

            return rows;
        }

        /// <summary>
        /// Each side is clamped on its own to the printable area and the image is stretched to that
        /// size, so no image ends up wider or taller than one page.
        /// </summary>
        public bool drawImage(Bitmap img)
        {//draw an image to the graphics context with the needed rescale.

            dimensions.curX = (int)m.left;

            int maxWidth;

            if (img.Size.Width > ((dimensions.maxX - (int)m.left - (int)m.right)))
            {
                maxWidth = dimensions.maxX - (int)m.left - (int)m.right;
            } 
            else
            {
                maxWidth = img.Size.Width; 
            }

            int maxHeight;
            if (img.Size.Height > (dimensions.maxY - (int)m.top - (int)m.bot - dimensions.footer))
            {
                // The 1 less than the area keeps a clamped image within needsNewPage's strict
                // limit when it starts at the top margin.
                maxHeight = dimensions.maxY - (int)m.top - (int)m.bot - dimensions.footer - 1;
            }
            else
            {
               maxHeight = img.Size.Height;
            }

            // A page break is taken only once per image; on the retry NewPage is already set and
            // the image is drawn even if it still does not fit. Drawing it clears the flag.
            if (this.needsNewPage(maxHeight) && !NewPage)
                {
                NewPage = true;

                    return false;
                }
            NewPage = false;
 
            // Drawn at the left margin and curY; the cursor then moves below the image.
            g.DrawImage(img, dimensions.curX, dimensions.curY, maxWidth, maxHeight);
            dimensions.curY += maxHeight;
            return true;
        }
        
        /// <summary>
        /// Renders the browser's document into a bitmap the size of the printable area, then prints
        /// that bitmap through drawImage. The browser is resized first so its content lays out at
        /// about the page width.
        /// </summary>
        public bool drawHTMLImage(System.Windows.Forms.WebBrowser b)
        {//draw a web browser object to the graphics context.
            System.Drawing.Rectangle scrollElement = b.Document.Body.ScrollRectangle;
            Rectangle screenElement = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            System.Drawing.Rectangle bounds = new System.Drawing.Rectangle() { Location = new Point(0, 0), Size = new Size((int)(this.dimensions.maxX - this.m.left - this.m.right), (int)(this.dimensions.maxY - this.m.top - this.m.bot)) };

            b.Width = bounds.Width - 20;
            b.Height = bounds.Height - 20;

            System.Drawing.Rectangle rc = bounds;

            // Draw the control into a bitmap
            Bitmap bmp = new Bitmap(rc.Width, rc.Height);

            IViewObject iViewObject = b.Document.DomDocument as IViewObject;

            using (Graphics g = Graphics.FromImage(bmp))
            {
                // The device context is released before the Graphics is disposed, since GDI+
                // drawing on it is blocked while the handle is held.
                IntPtr hdc = g.GetHdc();
                iViewObject.Draw(
                  (uint)DVASPECT.DVASPECT_CONTENT,
                  -1,
                  IntPtr.Zero,
                  IntPtr.Zero,
                  IntPtr.Zero,
                  hdc,
                  ref rc,
                  ref bounds,
                  IntPtr.Zero,
                  0);
                g.ReleaseHdc(hdc);
            }

            // The bitmap is disposed after drawing; a refused draw renders a new one on the retry.
            using (bmp)
                return this.drawImage(bmp);
        }

        /*
         * FUNCTIONS: Utilities
        */
        private void drawFooter()
        {//draw the footer to the current page
            // Rule across the printable width at the footer line, with the page label 10 below it,
            // right-aligned 20 inside the right margin.
            g.DrawLine(Pens.DarkGray, new Point((int)m.left, dimensions.curY), new Point(dimensions.maxX - (int)m.right, dimensions.curY));
            dimensions.curY += 10;
            string pg = "Page " + Convert.ToString(pageNumber);

            int x = dimensions.maxX - (int)g.MeasureString(pg, footer.f).Width - 20 - (int)m.right;

            g.DrawString(pg, footer.f, footer.b, new Point(x, dimensions.curY));
        }

        private int calculateTextHeight(string s, Font f)
        {
            // Measures without a width limit, so the result is a single line's height.
            return (int)g.MeasureString(s, f).Height;
        }

        private bool needsNewPage(int neededHeight)
        {
            // True when the element would end below the top of the footer area; for example curY
            // 680 and a need of 44 against a limit of 705 overflow.
            bool needsNewPage = dimensions.curY + neededHeight > (dimensions.maxY - m.bot - dimensions.footer);
            if (needsNewPage)
            {
                // Closing the page here means every caller that gets true must return false and
                // draw nothing else on this page.
                this.finalizeDocument();
            }

            return needsNewPage;
        }
        
    }

}
