/*
 * Builds the dialog from the settings in force and the template list, and the caller reads the
 * values back from its internal controls after OK. Templates with canInclude go to the "show"
 * list, checked when gMapInclude is set; templates with canTotal go to the "avg" list, checked
 * when gMapTotal is set. chosen turns a list's checked items into the name list that SetConfig
 * takes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EVDELIX.Advantage.DATools
{
    /// <summary>
    /// The Settings dialog: what TruckManager.SetConfig takes, opened with the values in force.
    /// </summary>
    class SettingsForm : Form
    {
        /// <summary>
        /// Internal so MainForm can read them once the dialog returns OK.
        /// </summary>
        internal ComboBox roundTo;
        internal NumericUpDown maxMapPoints;
        internal NumericUpDown fileChunkSize;
        internal CheckBox useCache;
        internal CheckedListBox show;
        internal CheckedListBox avg;

        public SettingsForm(string round, int points, int fileSize, bool cache, List<DataPointTemplate> templates)
        {
            this.Text = "Settings";
            this.ClientSize = new Size(420, 400);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;

            roundTo = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(150, 10), Width = 80 };
            roundTo.Items.AddRange(new object[] { "n0", "n1", "n2", "n3", "n4" });
            // A value that is not one of n0 to n4 leaves no item selected.
            roundTo.SelectedItem = round;
            // At least one map point, so the marker thinning never divides by zero.
            maxMapPoints = new NumericUpDown() { Minimum = 1, Maximum = 100000, Value = points, Location = new Point(150, 40), Width = 80 };
            // Value is set after Minimum and Maximum in the initializer; set first, it would be
            // checked against the default maximum of 100, so 1000 would throw.
            fileChunkSize = new NumericUpDown() { Minimum = 1, Maximum = 100000, Value = fileSize, Location = new Point(150, 70), Width = 80 };
            useCache = new CheckBox() { Text = "Use cache", Checked = cache, Location = new Point(10, 100), AutoSize = true };
            show = new CheckedListBox() { Location = new Point(10, 150), Size = new Size(195, 200), CheckOnClick = true };
            avg = new CheckedListBox() { Location = new Point(215, 150), Size = new Size(195, 200), CheckOnClick = true };
            foreach (DataPointTemplate p in templates)
            {
                // A template can appear in one list, both or neither, depending on its two flags.
                if (p.canInclude)
                    show.Items.Add(p.name, p.gMapInclude);
                if (p.canTotal)
                    avg.Items.Add(p.name, p.gMapTotal);
            }

            // The buttons' DialogResult closes the dialog with that result, so no click handlers
            // are needed.
            Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(250, 365) };
            Button cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(335, 365) };
            this.AcceptButton = ok;
            this.CancelButton = cancel;

            this.Controls.AddRange(new Control[] {
                new Label() { Text = "Number format", Location = new Point(10, 13), AutoSize = true }, roundTo,
                new Label() { Text = "Max map points", Location = new Point(10, 43), AutoSize = true }, maxMapPoints,
                new Label() { Text = "File chunk size", Location = new Point(10, 73), AutoSize = true }, fileChunkSize,
                useCache,
                new Label() { Text = "Show in bubbles", Location = new Point(10, 130), AutoSize = true }, show,
                new Label() { Text = "Total / average", Location = new Point(215, 130), AutoSize = true }, avg,
                ok, cancel });
        }

        /// <summary>
        /// Returns the checked names in list order; the items were added as names, so ToString
        /// gives them back unchanged.
        /// </summary>
        public static List<string> chosen(CheckedListBox list)
        {
            List<string> names = new List<string>();
            foreach (object item in list.CheckedItems)
                names.Add(item.ToString());
            return names;
        }
    }
}
