using System;
using System.IO;
using System.Reflection;

namespace Brirelio.Elm.Viewgen.Shared
{
    /// <summary>
    /// Helpers for Viewgen and its plugins.
    /// </summary>
    public static class Utils
    {
        private const string ConsoleLog = "console.log";

        public static string GetVersionFromAssembly(Assembly assembly)
        {
            return assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Viewgen's folder for temporary files (console.log and what plugins leave there).
        /// </summary>
        public static string GetTempDirectory()
        {
            return Path.Combine(Path.GetTempPath(), "viewgen");
        }

        public static string BackslashToSlash(string path)
        {
            return path.Replace('\\', '/');
        }

        /// <summary>
        /// Deletes the files in the temp directory except console.log, which is still being
        /// written; a file that can't be deleted is left.
        /// </summary>
        public static void TryToDeleteTempFiles()
        {
            string directory = GetTempDirectory();
            if (!Directory.Exists(directory))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(directory))
            {
                if (Path.GetFileName(file) == ConsoleLog)
                {
                    continue;
                }
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                    // left for the next run
                }
            }
        }
    }
}
