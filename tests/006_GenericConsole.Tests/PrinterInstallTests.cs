using System.IO;
using System.Reflection;
using Xunit;

namespace GenericConsole.Tests
{
    public class PrinterInstallTests
    {
        // The printer script is written, its start is tried and reported, and the script
        // file is deleted again.
        [Fact]
        public void RunReportsTheFailedStartAndLeavesNoScript()
        {
            string output = ProgramRun.InFreshFolder(Assembly.Load("GenericConsole.PrinterInstall"), out string folder, "hidden");
            Assert.False(string.IsNullOrWhiteSpace(output));
            Assert.Empty(Directory.GetFiles(folder));
        }
    }
}
