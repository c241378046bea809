using System;
using System.IO;
using System.Text;

namespace talnonix.Util {
    /// <summary>
    /// Log of the steps of a WebStamp call: each record is kept for LogString and, when LogInFile
    /// is set, also appended to the file at Path (its folder is created when missing).
    /// </summary>
    public class ProcessLog {

        private readonly StringBuilder _logString = new StringBuilder();

        public string Path { get; set; }

        public bool LogInFile { get; set; }

        public string LogString {
            get { return _logString.ToString(); }
        }

        public ProcessLog() {
            Path = String.Empty;
        }

        public void Log(string whatWeDo, bool state, string result = "", string message = "") {
            // One record a line: timestamp, step, state, result and message, separated by semicolons.
            string line = String.Format("{0};{1};{2};{3};{4}", DateTime.Now.ToString("yyyyMMdd HHmmss"), whatWeDo, state, result, message);
            _logString.AppendLine(line);
            if (LogInFile && !String.IsNullOrEmpty(Path)) {
                string dir = System.IO.Path.GetDirectoryName(Path);
                if (!String.IsNullOrEmpty(dir)) {
                    Directory.CreateDirectory(dir);
                }
                File.AppendAllText(Path, line + Environment.NewLine);
            }
        }
    }
}
