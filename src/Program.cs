/*
 * Runs the connection dialog as its own message loop; only when it leaves a connection in
 * ConnectionForm.Result does a second loop run the main window on it.
 */
using System;
using System.Windows.Forms;

namespace FalloutClient
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Application.Run(new ConnectionForm());
            if (ConnectionForm.Result != null)
                Application.Run(new MainForm(ConnectionForm.Result));
        }
    }
}
