using System;
using System.IO;
using System.Reflection;

namespace GenericConsole.Tests
{
    /// <summary>
    /// Runs a program's Main in a new temporary folder, as a user starting it there would, and
    /// returns what it printed.
    /// </summary>
    internal static class ProgramRun
    {
        public static string InFreshFolder(Assembly program, out string folder, params string[] args)
        {
            folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string before = Environment.CurrentDirectory;
            TextWriter console = Console.Out;
            var output = new StringWriter();
            try
            {
                Environment.CurrentDirectory = folder;
                Console.SetOut(output);
                program.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
                Environment.CurrentDirectory = before;
            }
            return output.ToString();
        }
    }
}
