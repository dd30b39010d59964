/*
 * Starts the tool. Unhandled exceptions are routed to message boxes, and an optional process id is
 * read from the command line. That process is allowed to bring windows to the foreground, and
 * Form1 runs inside a pipe logger tied to the id. Form1 also uses ShowError to report failures.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ThreeDMLTool.Properties;
using UIBase.Controller;

namespace ThreeDMLTool
{
    static class Program
    {
        [DllImport("user32.dll")]
        static extern bool AllowSetForegroundWindow(int dwProcessId);

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // unhandled exception handling
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            // In CatchException mode, UI-thread exceptions reach Application_ThreadException.
            // Exceptions on other threads go to the AppDomain handler, which shows the raw
            // exception text.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var args = System.Environment.GetCommandLineArgs();
            uint processId = 0;
            // args[0] is the executable path, so the id is the second argument passed in. Without
            // it the id stays 0, and uint.Parse throws on a non-numeric value.
            if (args.Length > 2)
            {
                processId = uint.Parse(args[2]);
            }
            using (var pipeLogger = new SLPipeLoggerWrapper(processId))
            {
                AllowSetForegroundWindow((int)processId);
                Application.Run(new Form1());
            }
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ShowError(e.Exception);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.ExceptionObject.ToString());
        }

        public static void ShowError(Exception ex)
        {
            ShowError(ex.ToString());
        }

        public static void ShowError(string error)
        {
            MessageBox.Show(error, Resources.Make3DML, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
