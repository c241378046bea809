/*
 * Appends one semicolon-separated record per Write call to a text file at Path, creating the file
 * and its parent folder first when needed. Each call opens the file, writes, and closes the writer
 * in a finally block; an empty Path turns logging off.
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
            Path = path;
        }

        public ProcessLog()
        {
            Path = String.Empty;
        }

        public void Write(string whatWeDo, bool state, string result = "", string message = "")
        {
            try
            {
                // A null or empty Path makes the call a silent no-op.
                if (String.IsNullOrEmpty(Path))
                    return;

                if (!File.Exists(Path))
                {
                    // A path with no folder separator, or one only at index 0, skips folder
                    // creation.
                    var separatorIndex = Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                    if (separatorIndex > 0)
                    {
                        var dir = Path.Substring(0, separatorIndex);
                        if (!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }
                    }
                    writer = File.CreateText(Path);
                }
                else
                {
                    writer = File.AppendText(Path);
                }
                // Fields are local time as yyyyMMdd HHmmss, the action text, the bool printed as
                // True or False, then result and message, which default to empty.
                writer.WriteLine("{0};{1};{2};{3};{4}",
                    DateTime.Now.ToString("yyyyMMdd HHmmss"),
                    whatWeDo,
                    state,
                    result,
                    message);
            }
            finally
            {
                if(writer!=null)
                        writer.Close();
            }

        }
    }
}
