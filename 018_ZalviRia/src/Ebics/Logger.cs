/*
 * Appends time-stamped text lines to a log file and never lets a logging failure reach the caller.
 * DebugLog picks its target file from the application setting DebugLog and then hands the line to
 * WriteLog.
 */
using System;
using System.IO;
using System.Configuration;

namespace ZalviRia.Ebics {
    static class Logger {
        public static void WriteLog(string logLine, string filename) {
            // A null or empty file name turns logging off for this call.
            if (string.IsNullOrEmpty(filename)) {
                return;
            }
            StreamWriter swLog = null;
            bool swExists = false;
            try {
                // The second argument opens the file in append mode and creates it if it does not
                // exist.
                swLog = new StreamWriter(filename, true);
                swExists = true;
                // Each line is the local time in the form year.month.day hour.minute.second, then
                // " - ", then the text.
                swLog.WriteLine("{0} - {1}", DateTime.Now.ToString("yyyy.MM.dd HH.mm.ss"), logLine);
                swLog.Close();
                swLog.Dispose();
            } catch (Exception) {
                // Ignored
                try {
                    // swExists is set only after the constructor returns, so Close is called only
                    // on a writer that was actually opened.
                    if (swExists) {
                        swLog.Close();
                    }
                    if (swLog != null) {
                        swLog.Dispose();
                    }
                } catch (Exception) {
                    // Ignored
                }
            }
        }

        /// <summary>
        /// A missing DebugLog key or a blank value means no debug logging is written.
        /// </summary>
        public static void DebugLog(string logLine) {
            var x = ConfigurationManager.AppSettings["DebugLog"];
            if (x == null) {
                return;
            }
            var file = x.ToString();
            if (string.IsNullOrWhiteSpace(file)) {
                return;
            }
            WriteLog(logLine, file);
        }
    }    
}
