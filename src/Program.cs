/*
 * Helper writes timestamped log lines to a file only when logging is switched on and a file name
 * is set, and Program starts the Windows Forms application with a Tester form.
 */
namespace PriviTix
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    public static class Helper
    {
        public static bool LoggingEnabled = false;
        public static string LogFileName = String.Empty;

        /// <summary>
        /// Opens the file in append mode on each call, writes one line stamped with the current
        /// time, and closes it in finally. Errors from opening or writing are swallowed.
        /// </summary>
        public static void LogMessage(String Message)
        {
            try
            {
                if (!LoggingEnabled || String.IsNullOrEmpty(LogFileName))
                    return;

                StreamWriter tw = null;
                try
                {
                    tw = new StreamWriter(LogFileName, true);
                    tw.WriteLine(DateTime.Now.ToLocalTime().ToString() + " - " + Message);
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (tw != null)
                        tw.Close();
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
    }

    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until the Tester form closes.
            Application.Run(new Tester());
        }
    }
}
