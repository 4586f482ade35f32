/*
 * Appends timestamped lines to updater.log in the working folder, opening and closing the file for
 * every message. A failed write is printed to the console rather than thrown.
 */
using System;
using System.Text;
using System.IO;

namespace Updater
{
    static class Logger
    {
        public static void Info(string message)
        {
            Output("Info", message);
        }

        internal static void Error(string message)
        {
            Output("Error", message);
        }

        private static void Output(string level, string message)
        {
            try
            {
                StreamWriter sw = new StreamWriter("updater.log", true, Encoding.UTF8);
                // Width -5 left-aligns the level, so "Info" gets a trailing space and lines up
                // with "Error".
                sw.WriteLine(String.Format("{0:yyyy/MM/dd HH:mm:ss} [{1, -5}] {2}", DateTime.Now, level, message));
                sw.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}
