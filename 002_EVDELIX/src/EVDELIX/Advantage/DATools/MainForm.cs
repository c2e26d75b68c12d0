/*
 * Builds the window's controls, then hands the truck list, map and filter pickers to a
 * TruckManager and drives it from the menu entries. Each job goes through runAction, which
 * disables every job entry and the truck list until the manager raises OnActionUpdate with done
 * set (or Cancel is chosen). The manager's three event handlers re-send themselves to the UI
 * thread with Invoke when raised from another thread, then update the progress bar, status log and
 * summary. The settings fields are kept here, passed to the Settings dialog and pushed to the
 * manager with SetConfig.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EVDELIX.Advantage.DATools
{
    /// <summary>
    /// The main window: the trucks, the map, the filter bounds, the summary and the status log,
    /// with one menu entry a job. One action runs at a time; the job entries wait until the
    /// running one reports done.
    /// </summary>
    public class MainForm : Form
    {
        private ListBox truckList;
        private googleMaps map;
        private DateTimePicker filterLow;
        private DateTimePicker filterHigh;
        private ListView summaryList;
        private ListBox statusLog;
        private ProgressBar progress;
        private double progressValue;
        /// <summary>
        /// Every entry made by jobItem, switched together by setBusy; Exit and Cancel are built
        /// without jobItem, so they stay usable while an action runs.
        /// </summary>
        private List<ToolStripMenuItem> jobItems = new List<ToolStripMenuItem>();
        /// <summary>
        /// Set by runAction and cleared only by a done OnActionUpdate or by cancel_Click.
        /// </summary>
        private bool busy;

        private TruckManager manager;
        private print.printer report;
        private ErrorSend err;
        private string workspace;

        // The settings in force, TruckManager's defaults until Settings... changes them.
        private string roundTo = "n2";
        private int maxMapPoints = 10;
        private int fileChunkSize = 10;
        private bool useCache = true;

        /// <summary>
        /// Lets each manager event handler call itself again on the UI thread through Invoke.
        /// </summary>
        private delegate void EventCallback(object sender, EventArgs e);

        public MainForm(string workspace, ref ErrorSend err)
        {
            this.workspace = workspace;
            this.err = err;

            InitializeComponent();

            // Must come after InitializeComponent, because the controls passed by ref are still
            // null before it.
            manager = new TruckManager(ref truckList, ref map, ref filterLow, ref filterHigh, this);
            manager.OnStatusMessage += manager_OnStatusMessage;
            manager.OnActionUpdate += manager_OnActionUpdate;
            manager.OnSummaryUpdateReq += manager_OnSummaryUpdateReq;
            report = new print.printer();

            // The work is deferred to Load so it starts once the form's handle exists, which the
            // Invoke calls in the event handlers need.
            this.Load += MainForm_Load;
        }

        private void InitializeComponent()
        {
            this.Text = "DATools";
            this.ClientSize = new Size(1100, 720);

            map = new googleMaps() { Dock = DockStyle.Fill };

            truckList = new ListBox() { Dock = DockStyle.Top, Height = 180, IntegralHeight = false };
            truckList.SelectedIndexChanged += truckList_SelectedIndexChanged;
            filterLow = new DateTimePicker() { Dock = DockStyle.Top, Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm" };
            filterHigh = new DateTimePicker() { Dock = DockStyle.Top, Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm" };
            summaryList = new ListView() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            summaryList.Columns.Add("Item", 120);
            summaryList.Columns.Add("Value", 100);

            Panel left = new Panel() { Dock = DockStyle.Left, Width = 250 };
            // Docked controls are laid out from the last added, so they are added bottom first.
            left.Controls.Add(summaryList);
            left.Controls.Add(new Label() { Text = "Summary", Dock = DockStyle.Top, Height = 18 });
            left.Controls.Add(filterHigh);
            left.Controls.Add(new Label() { Text = "To", Dock = DockStyle.Top, Height = 18 });
            left.Controls.Add(filterLow);
            left.Controls.Add(new Label() { Text = "From", Dock = DockStyle.Top, Height = 18 });
            left.Controls.Add(truckList);
            left.Controls.Add(new Label() { Text = "Trucks", Dock = DockStyle.Top, Height = 18 });

            statusLog = new ListBox() { Dock = DockStyle.Bottom, Height = 120, IntegralHeight = false, HorizontalScrollbar = true };
            progress = new ProgressBar() { Dock = DockStyle.Bottom, Height = 16, Maximum = 100 };

            MenuStrip menu = new MenuStrip() { Dock = DockStyle.Top };
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add(jobItem("Import Datalog...", importDatalog_Click));
            file.DropDownItems.Add(jobItem("Open Workspace...", openWorkspace_Click));
            file.DropDownItems.Add(jobItem("Save Workspace...", saveWorkspace_Click));
            file.DropDownItems.Add(jobItem("Export Truck...", exportTruck_Click));
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add(jobItem("Print Preview...", printPreview_Click));
            file.DropDownItems.Add(jobItem("Print...", print_Click));
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add(new ToolStripMenuItem("Exit", null, (s, e) => Close()));
            ToolStripMenuItem truck = new ToolStripMenuItem("&Truck");
            truck.DropDownItems.Add(jobItem("Delete Truck", (s, e) => manager.TruckDelete()));
            truck.DropDownItems.Add(jobItem("Clear All", (s, e) => manager.ClearAll()));
            truck.DropDownItems.Add(jobItem("Filter", filter_Click));
            truck.DropDownItems.Add(jobItem("Clear Filter", clearFilter_Click));
            ToolStripMenuItem tools = new ToolStripMenuItem("T&ools");
            tools.DropDownItems.Add(jobItem("Settings...", settings_Click));
            tools.DropDownItems.Add(new ToolStripMenuItem("Cancel", null, cancel_Click));
            menu.Items.AddRange(new ToolStripItem[] { file, truck, tools });

            this.Controls.Add(map);
            this.Controls.Add(left);
            this.Controls.Add(statusLog);
            this.Controls.Add(progress);
            this.Controls.Add(menu);
            this.MainMenuStrip = menu;
        }

        private ToolStripMenuItem jobItem(string text, EventHandler click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text, null, click);
            jobItems.Add(item);
            return item;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Runs outside runAction, so it doesn't set the busy state.
            manager.loadConfigurationFile();
            if (workspace != null)
                runAction(() => manager.LoadWorkspace(workspace));
        }

        // Starts an action that reports done through OnActionUpdate; the job entries wait till then.
        private void runAction(Action action)
        {
            // A request made while busy is dropped, not queued.
            if (busy)
                return;
            setBusy(true);
            // The action is called at once on the UI thread; the entries stay disabled until the
            // manager reports done, even after the action returns.
            action();
        }

        private void setBusy(bool b)
        {
            busy = b;
            foreach (ToolStripMenuItem item in jobItems)
                item.Enabled = !b;
            // The truck list is disabled too, because changing its selection starts ChangeView.
            truckList.Enabled = !b;
        }

        private void truckList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A selection that becomes null, as when the list is emptied, starts nothing.
            if (truckList.SelectedItem != null)
                runAction(manager.ChangeView);
        }

        private void manager_OnStatusMessage(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EventCallback(manager_OnStatusMessage), new object[] { sender, e });
                return;
            }
            statusLog.Items.Add(((StatusEventArgs)e).status);
            // Scrolls so the newest message is visible.
            statusLog.TopIndex = statusLog.Items.Count - 1;
        }

        private void manager_OnActionUpdate(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EventCallback(manager_OnActionUpdate), new object[] { sender, e });
                return;
            }
            ActionEventArgs a = (ActionEventArgs)e;
            if (!a.done)
            {
                // Partial updates add up and are clamped to the bar's maximum: three updates of 40
                // give 120, shown as 100.
                progressValue += a.status;
                progress.Value = (int)Math.Min(progress.Maximum, progressValue);
                return;
            }

            // A done update resets the bar and frees the job entries.
            progressValue = 0;
            progress.Value = 0;
            setBusy(false);
            // Setting the selection raises SelectedIndexChanged, which starts ChangeView through
            // runAction; this works only because setBusy(false) ran just above.
            if (truckList.SelectedItem == null && truckList.Items.Contains(manager.LastLoadedTruck))
                truckList.SelectedItem = manager.LastLoadedTruck;
        }

        private void manager_OnSummaryUpdateReq(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EventCallback(manager_OnSummaryUpdateReq), new object[] { sender, e });
                return;
            }
            SummaryData sum = ((SummaryEventArgs)e).sum;
            summaryList.Items.Clear();
            // Values use the chosen format; with "n2" in an en-US culture, 1234.5 shows as
            // "1,234.50".
            foreach (KeyValuePair<string, double> item in sum.SummaryMain)
                summaryList.Items.Add(new ListViewItem(new string[] { item.Key, item.Value.ToString(roundTo) }));
            summaryList.Items.Add(new ListViewItem(new string[] { "Points", sum.Points.ToString() }));
        }

        private void importDatalog_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog() { Filter = "Datalogs (*.log)|*.log|All files (*.*)|*.*" })
            {
                // A file for the truck on show redraws it; otherwise the new truck is selected when done.
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    runAction(() => manager.FileAdd(dlg.FileName, truckList.SelectedItem != null));
            }
        }

        private void openWorkspace_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog() { Filter = "Workspaces (*.daw)|*.daw|All files (*.*)|*.*" })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    runAction(() => manager.LoadWorkspace(dlg.FileName));
            }
        }

        private void saveWorkspace_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog() { Filter = "Workspaces (*.daw)|*.daw", DefaultExt = "daw" })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    runAction(() => manager.SaveWorkspace(dlg.FileName));
            }
        }

        private void exportTruck_Click(object sender, EventArgs e)
        {
            // Exporting needs a selected truck; without one the entry does nothing.
            if (truckList.SelectedItem == null)
                return;
            using (SaveFileDialog dlg = new SaveFileDialog() { Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*", DefaultExt = "csv" })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    runAction(() => manager.TruckExport(dlg.FileName));
            }
        }

        private void filter_Click(object sender, EventArgs e)
        {
            if (truckList.SelectedItem != null)
                runAction(() => manager.Filter(filterLow.Value, filterHigh.Value));
        }

        private void clearFilter_Click(object sender, EventArgs e)
        {
            if (truckList.SelectedItem != null)
                runAction(manager.ClearFilter);
        }

        private void settings_Click(object sender, EventArgs e)
        {
            // The dialog opens with the values in force and the manager's templates.
            using (SettingsForm dlg = new SettingsForm(roundTo, maxMapPoints, fileChunkSize, useCache, manager.TemplateData))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                // The local copies are updated first so the next Settings dialog opens with them.
                roundTo = (string)dlg.roundTo.SelectedItem;
                maxMapPoints = (int)dlg.maxMapPoints.Value;
                fileChunkSize = (int)dlg.fileChunkSize.Value;
                useCache = dlg.useCache.Checked;
                // The checked names of both lists go to the manager with the other settings.
                manager.SetConfig(roundTo, maxMapPoints, fileChunkSize, useCache, SettingsForm.chosen(dlg.show), SettingsForm.chosen(dlg.avg));
                // The data are rebuilt only when a truck is shown.
                if (truckList.SelectedItem != null)
                    runAction(manager.RefreshDataSet);
            }
        }

        private void printPreview_Click(object sender, EventArgs e)
        {
            // Printing isn't run through runAction; it uses a fresh picture of the map and the
            // manager's current summary.
            report.initReport(manager.Summary, mapPicture(), roundTo);
            report.printPreview();
        }

        private void print_Click(object sender, EventArgs e)
        {
            report.initReport(manager.Summary, mapPicture(), roundTo);
            report.print();
        }

        private Bitmap mapPicture()
        {
            // A bitmap the map's size receives the map's current drawing, bubble included if one
            // is open.
            Bitmap img = new Bitmap(map.Width, map.Height);
            map.DrawToBitmap(img, new Rectangle(0, 0, map.Width, map.Height));
            return img;
        }

        private void cancel_Click(object sender, EventArgs e)
        {
            // Cancel frees the entries and resets the bar itself instead of waiting for a done
            // update.
            manager.CancelCurrentAction();
            progressValue = 0;
            progress.Value = 0;
            setBusy(false);
        }
    }
}
