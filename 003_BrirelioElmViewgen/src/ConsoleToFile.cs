using System;
using System.IO;

namespace Brirelio.Elm.Viewgen
{
    /// <summary>
    /// Class to redirect output from Console to a file
    /// </summary>
    public class ConsoleToFile : IDisposable
    {
        readonly StreamWriter fileOutput;
        readonly TextWriter oldOutput;

        /// <summary>
        /// Output file location
        /// </summary>
        public ConsoleToFile(string outFileName)
        {
            // Keeps the current writer so Dispose can restore it. Dispose restores only standard
            // output; the error stream stays on the file writer.
            oldOutput = Console.Out;
            
            var directory = Path.GetDirectoryName(outFileName);
            if(!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            
            // FileMode.Create truncates an existing file, so each run starts a fresh log.
            // AutoFlush writes each call through at once, so output is kept even when the process
            // ends without Dispose.
            fileOutput = new StreamWriter(new FileStream(outFileName, FileMode.Create));
            fileOutput.AutoFlush = true;
            Console.SetOut(fileOutput);
            Console.SetError(fileOutput);
        }

        /// <summary>
        /// Dispose output handling
        /// </summary>
        public void Dispose()
        {
            Console.SetOut(oldOutput);
            fileOutput.Close();
        }
    }
}
