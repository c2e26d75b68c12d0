/*
 * Turns a PrintDocument into page images and shows them in a scrolling column. Setting Document
 * prints into a preview controller and stores the pages, and OnLoad then adds one picture box per
 * stored page. Document must therefore be set before the form loads.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace CoolPrintPreview
{
    /// <summary>
    /// A print preview dialog: renders every page of its Document through a
    /// PreviewPrintController into a PageImageList and shows them one after another, scrollable.
    /// </summary>
    public class CoolPrintPreviewDialog : Form
    {
        private PageImageList pages = new PageImageList();
        private FlowLayoutPanel view;

        private PrintDocument document;

        /// <summary>
        /// Setting the document renders its pages, before the dialog shows.
        /// </summary>
        public PrintDocument Document
        {
            get { return document; }
            set
            {
                document = value;
                // Clearing first means a new document replaces the old pages rather than adding to
                // them. The value must not be null, because its PrintController is read next.
                pages.Clear();

                // Output goes to the preview controller, and the finally block restores the old
                // controller even if printing throws.
                PrintController previous = document.PrintController;
                PreviewPrintController preview = new PreviewPrintController();
                document.PrintController = preview;
                try
                {
                    document.Print();
                }
                finally
                {
                    document.PrintController = previous;
                }

                // Page images exist only after Print has returned.
                foreach (PreviewPageInfo info in preview.GetPreviewPageInfo())
                    pages.Add(info.Image);
            }
        }

        public CoolPrintPreviewDialog()
        {
            this.Text = "Print Preview";
            this.StartPosition = FormStartPosition.CenterParent;
            view = new FlowLayoutPanel()
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                BackColor = Color.DimGray
            };
            this.Controls.Add(view);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Each page fits the dialog's width, keeping its proportions.
            int width = Math.Max(100, this.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 50);
            foreach (Image page in pages)
            {
                // Height is multiplied before it is divided, to keep integer precision: a width of
                // 533 and an 850 by 1100 page give 533 * 1100 / 850 = 689.
                view.Controls.Add(new PictureBox()
                {
                    Image = page,
                    SizeMode = PictureBoxSizeMode.Zoom,
                    BackColor = Color.White,
                    Size = new Size(width, width * page.Height / page.Width),
                    Margin = new Padding(10)
                });
            }
        }
    }
}
