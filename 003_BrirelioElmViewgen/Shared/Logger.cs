using System.IO;

namespace Brirelio.Elm.Viewgen.Shared
{
    /// <summary>
    /// Writes Viewgen's output to a file. At level ERROR, lines written with LogLevel.INFO as their
    /// argument are left out; every other line is written.
    /// </summary>
    public class Logger : StreamWriter
    {
        private readonly LogLevel level;

        public Logger(string fileName, LogLevel level)
            : base(new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
        {
            this.level = level;
            AutoFlush = true;
        }

        public override void WriteLine(string format, object arg0)
        {
            if (level == LogLevel.ERROR && arg0 is LogLevel && (LogLevel)arg0 == LogLevel.INFO)
            {
                return;
            }
            base.WriteLine(format, arg0);
        }
    }
}
