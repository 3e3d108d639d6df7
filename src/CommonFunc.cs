/*
 * Writes one line of exception details to a log file named after the current day, inside the log
 * folder described below. A shared lock serializes writers, and any failure while logging is
 * swallowed.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace K3ServiceToolControler
{
    class CommonFunc
    {
        /// <summary>
        /// The log folder is under the application directory. Log creates it when it is missing.
        /// </summary>
        private static string logPath = AppDomain.CurrentDomain.BaseDirectory + "SysLoger";
        /// <summary>
        /// Shared lock object, so that concurrent calls from different threads do not open or
        /// append to the same file at once.
        /// </summary>
        private static object obj = new object();
        
        public static void Log(Exception ex)
        {
            // The "yyyyMMdd" stamp gives an eight-digit name, so each calendar day gets its own
            // file and later calls that day append to it.
            string filename = Path.Combine(logPath, string.Format("{0}.log", DateTime.Now.ToString("yyyyMMdd")));
            lock (obj)
            {
                try
                {
                    Directory.CreateDirectory(logPath);
                    using (FileStream fs = new FileStream(filename, FileMode.Append, FileAccess.Write))
                    {
                        using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                        {
                            // Each entry has the program prefix, the local time, the source, the
                            // target site and the message. It carries no stack trace or inner
                            // exception.
                            sw.WriteLine("K3ServiceToolControler:" + DateTime.Now.ToString() + " , " + ex.Source + " , " + ex.TargetSite + " , " + ex.Message);
                        }
                    }
                }
                catch
                {
                }
            }
        }

    }
}
