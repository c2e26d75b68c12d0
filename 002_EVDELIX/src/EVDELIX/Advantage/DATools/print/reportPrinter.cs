/*
 * Lays out a report on a caller-supplied Graphics by moving a cursor down the page as titles,
 * wrapped text, table rows and images are drawn. Before drawing, the caller sets g, calls
 * initFonts, initSize and initFontColors, optionally calls useFooter to reserve a footer band, and
 * calls newPage to put the cursor at the top-left margin. Every draw method first measures how
 * tall its output will be and asks needsNewPage. If it does not fit, the footer is drawn, nothing
 * else is drawn and false is returned, so the caller must call newPage and repeat the call.
 * NewPage and TableEven carry state across such breaks so tables reprint their header and banding
 * restarts.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace EVDELIX.Advantage.DATools.print
{ 
    public class reportPrinter
    {
        /// <summary>
        /// curX and curY are the drawing cursor, maxX and maxY the page size, and footer the height
        /// kept free above the bottom margin, all in g's units.
        /// </summary>
        private struct DIM { public int curX, curY, maxX, maxY, footer; };
        /// <summary>
        /// Holds the current table's pens, brushes and header texts. Cols is taken from the header
        /// count, and drawRowSub reads that many cells from every row passed in.
        /// </summary>
        private struct TABLE { 
            public Pen TableBorder; 
            public Brush HeaderFill; 
            public Brush DataFill; 
            public Boolean evenOdd;
            public int Cols;
            public int ColsWidth;
            public String [] text;
        };

        private DIM dimensions = new DIM();
        /// <summary>
        /// The margins are floats and are cast to int wherever the cursor is placed.
        /// </summary>
        public MARGIN m = new MARGIN(0f,0f,0f,0f);
        private RFONT title;
        private RFONT footer;
        private RFONT regular;

        private TABLE table = new TABLE();


        private RFONT title1;
        private RFONT title2;

        public Graphics g;
        /// <summary>
        /// Records that useFooter ran, so a later initSize keeps the footer reservation instead of
        /// zeroing it.
        /// </summary>
        private Boolean useF;

        /// <summary>
        /// newPage increments this before the page's content is drawn, so starting from 0 the first
        /// page prints as 1.
        /// </summary>
        public int pageNumber;
        /// <summary>
        /// Banding flag for data rows: drawRow toggles it after each row, and drawString and page
        /// breaks reset it to false.
        /// </summary>
        private Boolean TableEven;

        /// <summary>
        /// Set when drawRow or drawImage run out of room; on the next call, drawRow reprints the
        /// header and drawImage draws even if the image does not fit.
        /// </summary>
        public Boolean NewPage;

        /// <summary>
        /// Note the order: height first, then width. The cursor goes to 0,0, not to the margins;
        /// newPage does that.
        /// </summary>
        public void initSize(int y, int x)
        {

            dimensions.maxX = x;
            dimensions.maxY = y;
            dimensions.curX = 0;
            dimensions.curY = 0;
            if (!useF)
                dimensions.footer = 0;
        }

        /// <summary>
        /// Derives all fonts from one base size: for base 10 the footer is 8 pt, title 25 pt bold,
        /// title1 18 pt bold and title2 18 pt underlined.
        /// </summary>
        public void initFonts(String fontName, float baseSize)
        {
            regular = new RFONT(new Font(fontName, baseSize, FontStyle.Regular, GraphicsUnit.Point, 0));
            footer = new RFONT(new Font(fontName, baseSize-2, FontStyle.Regular, GraphicsUnit.Point, 0));
            title = new RFONT(new Font(fontName, baseSize+15, FontStyle.Bold, GraphicsUnit.Point, 0));
            title1 = new RFONT(new Font(fontName, baseSize + 8, FontStyle.Bold, GraphicsUnit.Point, 0));
            title2 = new RFONT(new Font(fontName, baseSize + 8, FontStyle.Underline, GraphicsUnit.Point, 0));
        }

        /// <summary>
        /// Must follow initFonts, since the RFONT objects are created there.
        /// </summary>
        public void initPadding(int r, int f, int t, int t1, int t2) 
        {
            regular.paddingTB = r;
            footer.paddingTB = f;
            title.paddingTB = t;
            title1.paddingTB = t1;
            title2.paddingTB = t2;
        }

        /// <summary>
        /// regular.b colours all body, title and table text; footer.b is used only for the page
        /// number.
        /// </summary>
        public void initFontColors(System.Drawing.Brush r, System.Drawing.Brush f, System.Drawing.Brush t, System.Drawing.Brush t1, System.Drawing.Brush t2)
        {
            regular.b = r;
            footer.b =  f;
            title.b =  t;
            title1.b =  t1;
            title2.b =  t2;
        }

        public void newRow()
        {
            StringNewline();
        }
        /// <summary>
        /// Only moves the cursor and counts the page; it does not clear or draw anything.
        /// </summary>
        public void newPage()
        {
            dimensions.curX = (int)m.left;
            dimensions.curY = (int)m.top;
            pageNumber++;
        }
        /// <summary>
        /// Places the cursor at the top of the reserved band, e.g. maxY 1100, footer 39, bottom
        /// margin 50 gives a footer line at 1011.
        /// </summary>
        public void finalizeDocument()
        {
            dimensions.curY = dimensions.maxY - dimensions.footer - (int)m.bot;
            drawFooter();
        }
        public void useFooter()
        {
            // Needs g and the footer font. The band is one footer-font line plus 25, which covers
            // the 10-unit gap drawFooter leaves below its line.
            dimensions.footer = (int)g.MeasureString("AAA", footer.f).Height + 25;    
            useF = true;
        }

        /// <summary>
        /// The space check multiplies one line's height by the wrapped-line estimate from
        /// rowsNeeded. After drawing, the cursor moves one more line down and back to the left
        /// margin, so the next element starts below the title.
        /// </summary>
        public Boolean drawTitle(String text)
        {
            dimensions.curX = (int)m.left;
            int needed = calculateTextHeight(text, title.f) * rowsNeeded(text, title.f);
            if (needsNewPage(needed))
                return false;

            drawStringML(text, title.f);
            dimensions.curY += (int)g.MeasureString(text, title.f).Height;
            dimensions.curX = (int)m.left;
            return true;
        }

        /// <summary>
        /// Same steps as drawTitle with the title1 font.
        /// </summary>
        public Boolean drawTitle1(String text)
        {
            dimensions.curX = (int)m.left;
            int needed = calculateTextHeight(text, title1.f) * rowsNeeded(text, title1.f);
            if (needsNewPage(needed))
                return false;

            drawStringML(text, title1.f);
            dimensions.curY += (int)g.MeasureString(text, title1.f).Height;
            dimensions.curX = (int)m.left;
            return true;
        }
        /// <summary>
        /// Same steps as drawTitle with the underlined title2 font.
        /// </summary>
        public Boolean drawTitle2(String text)
        {
            dimensions.curX = (int)m.left;
            int needed = calculateTextHeight(text, title2.f) * rowsNeeded(text, title2.f);
            if (needsNewPage(needed))
                return false;

            drawStringML(text, title2.f);
            dimensions.curY += (int)g.MeasureString(text, title2.f).Height;
            dimensions.curX = (int)m.left;
            return true;
        }
        /// <summary>
        /// Moves the cursor right by a tab's width in the regular font without drawing.
        /// </summary>
        public void StringTab()
        {
            dimensions.curX += (int)g.MeasureString("\t", regular.f).Width;
        }

        /// <summary>
        /// One regular-font line height is measured on "AAA", the same probe used for table rows
        /// and the footer.
        /// </summary>
        public void StringNewline()
        {
            dimensions.curX = (int)m.left;
            dimensions.curY += (int)g.MeasureString("AAA", regular.f).Height;
        }

        /// <summary>
        /// Draws inline at the cursor with a temporary font of the regular family and size in the
        /// given style. The cursor stays at the end of the text, so consecutive calls continue on
        /// one line until StringNewline.
        /// </summary>
        public Boolean drawString(String text, FontStyle f) 
        {
            Font tempF = new Font(regular.f.FontFamily, regular.f.Size, f, GraphicsUnit.Point, 0);
            int needed = calculateTextHeight(text, tempF) * rowsNeeded(text, tempF);
            if (needsNewPage(needed))
            {
                tempF.Dispose();
                return false;
            }
            TableEven = false;
            drawStringML(text, tempF);
            tempF.Dispose();
            return true;
        }

        /// <summary>
        /// Column width is the printable width split evenly: maxX 850 with 50-unit side margins and
        /// 3 columns gives 250. The header is drawn at once, and false means it did not fit on this
        /// page.
        /// </summary>
        public Boolean initTable(Pen border, Brush fillTitle, Brush fillData, Boolean evenOdd, String [] text)
        {
            table.TableBorder = border;
            table.HeaderFill = fillTitle;
            table.DataFill = fillData;
            table.evenOdd = evenOdd;
            table.Cols = text.Length;
            // The margins are floats, so the width is divided with its fraction and Math.Floor
            // cuts it to whole pixels.
            table.ColsWidth = (int)(Math.Floor((double)((dimensions.maxX - m.left - m.right) / table.Cols)));
            table.text = text;
            return drawTableCols();
        }

        /// <summary>
        /// Header cells use bold. Each cell's line count is its unwrapped width plus 6 padding over
        /// the column width, rounded up; a 400-wide text in 250 columns needs 2 lines. The tallest
        /// cell sets the row height: lines × line height + 6.
        /// </summary>
        public Boolean drawTableCols()
        {
            Font tempF = new Font(regular.f.FontFamily, regular.f.Size, FontStyle.Bold, GraphicsUnit.Point, 0);
            int rowsNeeded = 0, neededRows;
            foreach (String t in table.text)
            {
                SizeF sizeNeeded = g.MeasureString(t, tempF);
                neededRows = ((int)Math.Ceiling((double)(sizeNeeded.Width + 6) / table.ColsWidth));
                if (neededRows > rowsNeeded) rowsNeeded = neededRows;
            }
            int needed = rowsNeeded * (int)(g.MeasureString("AAA", tempF).Height) + 6;
            

            if (needsNewPage(needed))
            {
                TableEven = false;
                tempF.Dispose();
                return false;
            }
            drawRowSub(table.text, tempF, table.HeaderFill, true, needed);
            tempF.Dispose();
            return true;
        }
        /// <summary>
        /// Draws the cells left to right starting at the left margin: a border, a fill inset by 1
        /// on each side when even is true, then word-wrapped text inset 3 from the left and 5 from
        /// the top. After the row, the cursor moves down by the full row height.
        /// </summary>
        private void drawRowSub(String [] text, Font f, Brush b, Boolean even, int needed)
        {
            dimensions.curX = (int)m.left;
            for (int i = 0; i < table.Cols; i++)
            {
                if (i != 0)
                {
                    dimensions.curX += table.ColsWidth;
                }
                g.DrawRectangle(table.TableBorder, new Rectangle(dimensions.curX, dimensions.curY, table.ColsWidth, needed));
                if (even)
                    g.FillRectangle(b, new Rectangle(dimensions.curX + 1, dimensions.curY + 1, table.ColsWidth - 2, needed - 2));

                String [] items = text[i].Split(' ');
                int textY = dimensions.curY + 5;
                String linetext = "";
                String templinetext;
                foreach (String item in items)
                {
                    templinetext = linetext + item + " ";
                    SizeF templinetextsize = g.MeasureString(templinetext, f);
                    // A line is flushed once adding the next word would reach the column width
                    // less 6; that word then starts the next line.
                    if ((int)(templinetextsize.Width) >= table.ColsWidth - 6)
                    {
                        g.DrawString(linetext, f, regular.b, new Point(dimensions.curX+3, textY));
                        textY += (int)g.MeasureString(linetext, f).Height;
                        linetext = "";
                    }
                    linetext = linetext + item + " ";
                }
                if (linetext != "")
                {
                    g.DrawString(linetext, f, regular.b, new Point(dimensions.curX+3, textY));
                }
 
            }
            dimensions.curX = (int)m.left;
            dimensions.curY += needed;
        }
        public Boolean drawRow(String[] text, FontStyle f)
        {
            

            // The previous drawRow hit a page break, so the header is repeated at the top of the
            // new page before this row.
            if (NewPage)
            {
                NewPage = false;
                drawTableCols();
            }
            Font tempF = new Font(regular.f.FontFamily, regular.f.Size, f, GraphicsUnit.Point, 0);
            int rowsNeeded = 0, neededRows;
            foreach (String t in text)
            {
                SizeF sizeNeeded = g.MeasureString(t, tempF);
                neededRows = ((int)Math.Ceiling((double)(sizeNeeded.Width + 6) / table.ColsWidth));
                if (neededRows > rowsNeeded) rowsNeeded = neededRows;
            }
            int needed = rowsNeeded *  (int)(g.MeasureString("AAA", tempF).Height) + 6;

            if (needsNewPage(needed))
            {
                TableEven = false;
                NewPage = true;
                tempF.Dispose();
                return false;
            }
            // Data fill applies only when banding is enabled and this row's turn is even, so with
            // evenOdd false no data row is filled.
            drawRowSub(text, tempF, table.DataFill, TableEven && table.evenOdd, needed);
            tempF.Dispose();
            // Alternates the banding flag so every other data row of a striped table gets the data
            // fill; drawString and a page break reset it to false.
            TableEven = !TableEven;
            return true;
        }

        
        
        /// <summary>
        /// Wraps words from the current cursor: when adding a word would pass the right margin, the
        /// words so far are drawn, the cursor returns to the left margin and moves down one line.
        /// The last line is drawn and the cursor left just after it, with a trailing space.
        /// </summary>
        private void drawStringML(String t, Font f)
        {
            String[] al = t.Split(' ');
            String tl = "";
            String temp = "";
            foreach (String item in al)
            {
                temp = tl + item + " ";
                if ((dimensions.curX + (int)g.MeasureString(temp, f).Width) > (dimensions.maxX - m.right))
                {
                    g.DrawString(tl, f, regular.b, new Point(dimensions.curX, dimensions.curY));
                    tl = "";
                    dimensions.curX = (int)m.left;
                    dimensions.curY += (int)g.MeasureString(item, f).Height;
                }
                tl = tl + item + " ";
            }
            if (tl != "")
            {
                g.DrawString(tl, f, regular.b, new Point(dimensions.curX, dimensions.curY));
                dimensions.curX += (int)g.MeasureString(tl, f).Width;
            }
        }

        /// <summary>
        /// Estimates line count by adding word widths, without spaces, from the current cursor and
        /// counting each time the right margin is crossed. With the cursor at 50, a right edge at
        /// 800 and three 300-wide words, the sums are 350, 650 and 950, giving 2 rows.
        /// </summary>
        private int rowsNeeded(String t, Font f)
        {
            int rows = 1;
            String[] al = t.Split(' ');
            int taken = 0;
            int curX = dimensions.curX;
            int curY = dimensions.curY;
            foreach (String item in al)
            {
                SizeF p = g.MeasureString(item, f);
                taken = (int)p.Width;
                curX += taken;
                if (curX > (dimensions.maxX - m.right))
                {
                    curX = (int)m.left;
                    curY += (int)g.MeasureString(item, f).Height;
                    rows++;
                }
            }

            return rows;
        }
        public Boolean drawImage(Bitmap img)
        {
            dimensions.curX = (int)m.left;
            int x, y;
            // Width and height are clamped separately to the printable area, so an oversized image
            // is stretched rather than scaled in proportion.
            x = img.Size.Width <= (dimensions.maxX - (int)m.left - (int)m.right) ? img.Size.Width : (dimensions.maxX - (int)m.left - (int)m.right);
            // The extra 1 lets a clamped image placed at the top margin pass the needsNewPage
            // test, since top + height then ends one unit above the footer band.
            y = img.Size.Height <= (dimensions.maxY - (int)m.top - (int)m.bot- dimensions.footer) ? img.Size.Height : (dimensions.maxY - (int)m.top - (int)m.bot - dimensions.footer - 1);
            // While NewPage is already set, the image is drawn even if it overflows, which keeps a
            // too-tall image from causing page breaks forever; drawing it clears the flag.
            if (needsNewPage(y) && !NewPage)
            {
                NewPage = true;
                return false;
            }
            NewPage = false;
            g.DrawImage(img, dimensions.curX, dimensions.curY, x, y);
            dimensions.curY += y;
            return true;
                
        }
        /// <summary>
        /// Renders the browser's current document through its COM view object into a 32-bit bitmap
        /// the size of the page inside the margins, then prints it with drawImage. drawImage then
        /// trims the height to leave room for the footer.
        /// </summary>
        public Boolean drawHTMLImage(System.Windows.Forms.WebBrowser b)
        {
            Rectangle bounds = new Rectangle();
            Rectangle scroll = b.Document.Body.ScrollRectangle;
            Rectangle screen = Screen.PrimaryScreen.Bounds;

            bounds.Location = new Point(0, 0);
            bounds.Size = new Size((int)(dimensions.maxX - m.left - m.right), (int)(dimensions.maxY - m.top - m.bot));
            // The control is sized 20 smaller than the bitmap in each direction before rendering.
            b.Width = bounds.Width - 20;
            b.Height = bounds.Height - 20;

            Rectangle r = bounds;
            Bitmap bitmap = new Bitmap(r.Width, r.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            IViewObject iViewObject = b.Document.DomDocument as IViewObject;
            Graphics gs = Graphics.FromImage(bitmap);
            try
            {
                // The device context is released before the Graphics is disposed in finally.
                IntPtr hdc = gs.GetHdc();
                iViewObject.Draw((uint)DVASPECT.DVASPECT_CONTENT, -1, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
                    hdc, ref r, ref bounds, IntPtr.Zero, 0);
                gs.ReleaseHdc(hdc);

            }

            finally
            {
                if (gs != null)
                    gs.Dispose();
            }

            // The bitmap is disposed once drawImage returns, whether or not it was drawn.
            using (bitmap)
                return drawImage(bitmap);
        }

        /// <summary>
        /// Draws a gray rule across the printable width at the cursor, then, 10 units lower, "Page
        /// n" right-aligned 20 units inside the right margin.
        /// </summary>
        private void drawFooter()
        {
            g.DrawLine(Pens.DarkGray, new Point((int)m.left, dimensions.curY), new Point(dimensions.maxX - (int)m.right, dimensions.curY));
            dimensions.curY += 10;
            String s = "Page " + Convert.ToString(pageNumber);
            int x = dimensions.maxX - (int)g.MeasureString(s, footer.f).Width - 20 - (int)m.right;
            g.DrawString(s, footer.f, footer.b, new Point(x, dimensions.curY));
        }

        /// <summary>
        /// Measures the text as one unwrapped block; callers multiply it by rowsNeeded.
        /// </summary>
        private int calculateTextHeight(String s, Font f)
        {
            return (int)g.MeasureString(s, f).Height;
        }
        /// <summary>
        /// Content fits while curY + height stays at or above the footer band's top. A failed check
        /// also draws the footer, so this is not a pure query.
        /// </summary>
        private Boolean needsNewPage(int neededHeight)
        {
            Boolean needsNewPage = ((dimensions.curY + neededHeight) > ((dimensions.maxY - m.bot) - dimensions.footer));
            if (needsNewPage)
                finalizeDocument();
            return needsNewPage;
        }

    }


    /// <summary>
    /// Pairs a font with its text brush and a padding value; the brush stays null until
    /// initFontColors sets it.
    /// </summary>
    public class RFONT
    {
        public Font f;
        public Brush b;
        public int paddingTB;


        public RFONT(Font fe)
        {
            f = fe;
        }

    }
    /// <summary>
    /// Pairs a command string with its argument array.
    /// </summary>
    public class DSTACK
    {
        public String command;
        public object[] args;
        public DSTACK(String c, object[] a)
        {
            command = c;
            args = a;
        }
    }

    /// <summary>
    /// Constructor order is top, bottom, left, right, in the same units as the page size.
    /// </summary>
    public class MARGIN
    {
        public float top;
        public float bot;
        public float left;
        public float right;
        public MARGIN(float t, float b, float l, float r)
        {
            top = t;
            bot = b;
            left = l;
            right = r;
        }
    }
}
