/*
 * Appends one time-stamped line per call to a file beside the executable, through one shared
 * instance whose lock keeps concurrent lines from mixing.
 */
using System;
using System.IO;

namespace iDetector
{
    /// <summary>
    /// The tool's log: one line per call, with a time stamp, in logFname.
    /// </summary>
    public class Log
    {
        public static string logFname = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iDetector.log");
        private static Log _instance = new Log();
        private readonly object _locker = new object();

        public static Log Instance()
        {
            return _instance;
        }

        public void Write(string format, params object[] args)
        {
            // With no args the text is written as is, so a message containing braces needs no
            // escaping.
            string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
            lock (_locker)
            {
                try
                {
                    File.AppendAllText(logFname, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + text + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
