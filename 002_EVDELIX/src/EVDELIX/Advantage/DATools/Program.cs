/*
 * Installs handlers on an unhandled-exception dialog, then runs the main form, passing it the
 * optional first command-line argument and an ErrorSend instance. One handler only displays the
 * exception's message and stack trace. The other sends them through the same ErrorSend instance
 * when the user's choice asks for it, reports any send failure, exits the application and may
 * launch a new copy.
 */
using System;
using System.Windows.Forms;
using C5;

namespace EVDELIX.Advantage.DATools
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        
        [STAThread]
        static void Main(string[] args)
        {
            Zayko.Dialogs.UnhandledExceptionDlg.UnhandledExceptionDlg UnhandledExceptionDlg = new Zayko.Dialogs.UnhandledExceptionDlg.UnhandledExceptionDlg();
            // The send handler captures this local, and MainForm receives it by reference, so both
            // use one error sender.
            ErrorSend err = new ErrorSend();
            UnhandledExceptionDlg.RestartApp = false;
            UnhandledExceptionDlg.OnShowErrorReport += new Zayko.Dialogs.UnhandledExceptionDlg.UnhandledExceptionDlg.SendExceptionClickHandler(
                delegate(object sender, Zayko.Dialogs.UnhandledExceptionDlg.SendExceptionClickEventArgs ex)
                {
                    // This handler only shows the details in a message box; nothing is sent and
                    // the application keeps running.
                    MessageBox.Show ("Error Message:\n-------------\n" + ex.UnhandledException.Message + "\n\nStack:\n-------------\n" + ex.UnhandledException.StackTrace);
                          
                }
            );
            UnhandledExceptionDlg.OnSendExceptionClick +=
                  new Zayko.Dialogs.UnhandledExceptionDlg.UnhandledExceptionDlg.SendExceptionClickHandler(
                      delegate(object sender, Zayko.Dialogs.UnhandledExceptionDlg.SendExceptionClickEventArgs ex)
                      {
                          // Details are forwarded only when the event arguments say the user chose
                          // to send them; otherwise the handler goes straight to exit.
                          if (ex.SendExceptionDetails)
                          {
                              // A failed send is caught and shown so the handler still reaches the
                              // exit and restart steps below.
                              try
                              {
                                  err.send(ex.UnhandledException.Message, ex.UnhandledException.StackTrace);

                              }catch (Exception e){
                                  // The message goes in as a format argument, so braces in it
                                  // print as they are; the caption is not printed.
                                  Console.WriteLine ("Error: {0}", e.Message.ToString (), "Could not send Error Report");
                                  
                                  MessageBox.Show("Error: " + e.Message.ToString(), "Could not send Error Report", MessageBoxButtons.OK, MessageBoxIcon.Error);

                              }
                          }
                          // Exit is requested before the restart check, so a restart starts a
                          // fresh process from the same executable while this one closes.
                          Application.Exit();
                          if (ex.RestartApp)
                          {
                              System.Diagnostics.Process.Start(Application.ExecutablePath);
                          }
                      }
                  );

            // Visual styles and text rendering defaults must be set before the first window is
            // created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            MainForm mainForm;

            // Only the first argument is used; with no arguments MainForm receives null.
            if (args.Length > 0)
            {
                // ref lets the constructor assign a different sender to err, and the handler above
                // would then use that one.
                mainForm = new MainForm(args[0],ref (err));
            }
            else
            {
                mainForm = new MainForm(null, ref(err));
            }
            // Blocks until the main form closes.
            Application.Run(mainForm);
        }

    }
}
