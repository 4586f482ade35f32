/*
 * Exits at once if another process with the same name is running. Otherwise it works out the
 * target executable and the mode from the command line and runs the updater window. Once the
 * window closes, it starts the target with --updated unless in config mode.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Updater
{
    static class Program
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (PrevInstance())
            {
                return;
            }

            Assembly asm = Assembly.GetEntryAssembly();
            // The default target is RefRain.exe in the folder above the one holding this updater.
            String exePath = Path.GetDirectoryName(asm.Location) + @"/../RefRain.exe";
            // Exactly one argument chooses the mode: "--config" selects config mode, and any other
            // single argument replaces the target path. No arguments or several keep the default
            // path.
            bool fromConfig = Environment.GetCommandLineArgs().Length == 2 &&
                Environment.GetCommandLineArgs()[1] == "--config";
            if (Environment.GetCommandLineArgs().Length == 2 && !fromConfig)
            {
                exePath = Environment.GetCommandLineArgs()[1];
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmUpdater(exePath, fromConfig));
            // Outside config mode the target is launched whatever the update outcome, including
            // cancel or error. A failed start is only logged.
            if (fromConfig)
            {
                return;
            }

            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(exePath, "--updated");
                psi.WorkingDirectory = Path.GetDirectoryName(exePath);
                System.Diagnostics.Process.Start(psi);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                Logger.Error(e.StackTrace);
            }
        }

        public static bool PrevInstance()
        {
            string myProcessName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;

            if (System.Diagnostics.Process.GetProcessesByName(myProcessName).Length > 1)
            {
                // Brings the main window of the other process with this name to the front before
                // this one exits.
                SetForegroundWindow(System.Diagnostics.Process.GetProcessesByName(myProcessName).First(p => p.Id != System.Diagnostics.Process.GetCurrentProcess().Id).MainWindowHandle);

                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
