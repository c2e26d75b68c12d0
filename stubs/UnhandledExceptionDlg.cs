// Stand-in for Zayko's UnhandledExceptionDlg (no package registry serves it): the members
// DATools' Program.Main uses. Creating it hooks the exceptions that nothing catches, on the UI
// thread and on worker threads, and shows a dialog for each.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Zayko.Dialogs.UnhandledExceptionDlg
{
    public class SendExceptionClickEventArgs : EventArgs
    {
        public bool SendExceptionDetails;
        public Exception UnhandledException;
        public bool RestartApp;

        public SendExceptionClickEventArgs(bool send, Exception ex, bool restart)
        {
            SendExceptionDetails = send;
            UnhandledException = ex;
            RestartApp = restart;
        }
    }

    public class UnhandledExceptionDlg
    {
        public delegate void SendExceptionClickHandler(object sender, SendExceptionClickEventArgs args);

        public event SendExceptionClickHandler OnShowErrorReport;
        public event SendExceptionClickHandler OnSendExceptionClick;

        /// <summary>Whether the dialog's "restart" choice starts checked.</summary>
        public bool RestartApp = true;

        public UnhandledExceptionDlg()
        {
            // Must run before any window exists.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, e) => ShowDialog(e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (s, e) => ShowDialog(e.ExceptionObject as Exception);
        }

        private void ShowDialog(Exception ex)
        {
            // A worker thread's exception is shown on the UI thread while the worker waits.
            Form owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (owner != null && owner.InvokeRequired)
            {
                owner.Invoke(new Action<Exception>(ShowDialog), ex);
                return;
            }

            using (Form dlg = new Form())
            {
                dlg.Text = "Unhandled Exception";
                dlg.ClientSize = new Size(420, 170);
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.StartPosition = FormStartPosition.CenterScreen;

                Label msg = new Label() { Text = "The program has met an error and must close:\n" + ex.Message, Location = new Point(10, 10), Size = new Size(400, 50) };
                LinkLabel details = new LinkLabel() { Text = "Show details", Location = new Point(10, 65), AutoSize = true };
                CheckBox send = new CheckBox() { Text = "Send error report", Checked = true, Location = new Point(10, 90), AutoSize = true };
                CheckBox restart = new CheckBox() { Text = "Restart the program", Checked = RestartApp, Location = new Point(10, 112), AutoSize = true };
                Button close = new Button() { Text = "Close", DialogResult = DialogResult.OK, Location = new Point(330, 135) };

                details.LinkClicked += (s, e) =>
                {
                    if (OnShowErrorReport != null)
                        OnShowErrorReport(this, new SendExceptionClickEventArgs(send.Checked, ex, restart.Checked));
                };
                dlg.Controls.AddRange(new Control[] { msg, details, send, restart, close });
                dlg.AcceptButton = close;
                dlg.ShowDialog();

                if (OnSendExceptionClick != null)
                    OnSendExceptionClick(this, new SendExceptionClickEventArgs(send.Checked, ex, restart.Checked));
            }
        }
    }
}
