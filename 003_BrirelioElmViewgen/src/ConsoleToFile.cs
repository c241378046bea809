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
        readonly TextWriter oldError;

        /// <summary>
        /// Output file location
        /// </summary>
        public ConsoleToFile(string outFileName)
        {
            // Keeps the current writers so Dispose can restore them. Dispose restores both standard
            // output and the error stream.
            oldOutput = Console.Out;
            oldError = Console.Error;
            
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
            Console.SetError(oldError);
            fileOutput.Close();
        }
    }
}
