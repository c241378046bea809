/*
 * Appends one semicolon-separated line per Write call to the log file at Path, opening the file
 * for that call and closing it again afterwards. An empty Path turns logging off, and a missing
 * file is created along with its folder.
 */
using System;
using System.IO;

namespace QuaroLor
{
    public class ProcessLog
    {
        private StreamWriter writer;

        public string Path { get; set; }

        public ProcessLog(string path)
        {
            this.Path = path;
        }

        public ProcessLog()
        {
            this.Path = String.Empty;
        }

        public void Write(string whatWeDo, bool state, string result = "", string message = "")
        {
            try
            {
                if (String.IsNullOrEmpty(this.Path))
                {
                    // Logging is off: nothing is opened and no exception is raised.
                    return;
                }
                if (!File.Exists(this.Path))
                {
                    // pfad erstellen falls nötig
                    int index = this.Path.LastIndexOf(@"\");
                    // Only a backslash past the first character yields a folder, e.g.
                    // "C:\logs\run.csv" gives "C:\logs".
                    if (index > 0)
                    {
                        string path = this.Path.Substring(0, index);
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                    }
                    writer = File.CreateText(this.Path);
                }
                else
                {
                    writer = File.AppendText(this.Path);
                }
                // Fields are local time, action, state as True or False, result, message.
                writer.WriteLine(String.Format("{0};{1};{2};{3};{4}", DateTime.Now.ToString("yyyyMMdd HHmmss"), whatWeDo, state, result, message));
            }
            finally
            {
                // Closing flushes the line and releases the file.
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }
    }
}
