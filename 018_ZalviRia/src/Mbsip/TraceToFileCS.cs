using System;
using System.IO;
using System.Reflection;

namespace ZalviRia.Mbsip {
    /// <summary>
    /// Appends timestamped lines to one trace file per day in a fixed folder.
    /// </summary>
    public static class TraceToFileCS {
        /// <summary>
        /// Only serializes writers inside this process. Other processes writing the same file are
        /// not covered.
        /// </summary>
        static object lockOnObject_TraceExceptions = new Object();

        public static void TraceLog(string logText) {

            StreamWriter sw;
            DateTime thisLogTime = DateTime.Now;

            string tmpstamp = string.Format("{0:yyyy.MM.dd-HH:mm:ss}", thisLogTime);

            string tmpName = string.Format("{0:yyyy.MM.dd_}", thisLogTime) + "TraceLog.txt";

            // Fixed at 0, so the folder next to the executing assembly is never used.
            int saveExe = 0;
            
            string saveIn = null;
            if (saveExe == 1) {
                saveIn = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            else {
                // The folder is not created here. If it is missing, the write throws to the
                // caller, since this method has no catch.
                saveIn = Path.DirectorySeparatorChar == '\\' ? @"C:\Tmp\" : Path.GetTempPath();
            }

            string fileNameTarget = Path.Combine(saveIn, tmpName);
            
            // Two threads trying to write to the file at the same time
            // To avoid a conflict, you need to lock the access to the file 
            // using a common object
            lock (lockOnObject_TraceExceptions) {
                // Create a StreamWriter and set to append data to the existing log. 
                if (System.IO.File.Exists(fileNameTarget)) {
                    // if the file exists will just append the data to the existing file 
                    sw = System.IO.File.AppendText(fileNameTarget);
					
                } else {
                    // if not it will create new file and add data to the file
                    sw = System.IO.File.CreateText(fileNameTarget);
				}
				
				// Insert data to the file
				sw.WriteLine("[" + tmpstamp + "]" + logText);
				sw.Close();
			} // lock
        }
    }
}
