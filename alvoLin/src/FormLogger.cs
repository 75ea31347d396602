/*
 * Keeps every timestamped log entry in one in-memory string, which SaveLog writes out whole,
 * replacing the file's contents; LogInternal simply calls Log.
 */
using System;
using System.Linq;
using System.IO;

namespace alvoLin
{
    public class FormLogger : ILogger
    {
        private string logtxt = "";

        public void Log(string newtxt)
        {
            string datestr = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            // A message that contains a blank line gets one extra CRLF after it.
            logtxt += "[" + datestr + "]: " + newtxt + "\r\n" +
                      (newtxt.Contains("\r\n\r\n") ? "\r\n" : "");
        }

        public void LogInternal(string newtxt)
        {
            Log(newtxt);
        }

        public void SaveLog(string filename)
        {
            File.WriteAllText(filename, logtxt);
        }
    } // end class 
} //end namespace
