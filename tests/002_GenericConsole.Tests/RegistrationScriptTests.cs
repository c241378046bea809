using System.IO;
using System.Reflection;
using Xunit;

namespace GenericConsole.Tests
{
    public class RegistrationScriptTests
    {
        // The program writes its script into the current folder, tries to start it, relays
        // what happens and deletes the script again. On Linux the start fails: the message is
        // printed and no .bat file is left.
        [Fact]
        public void HiddenRunReportsTheFailedStartAndLeavesNoScript()
        {
            string output = ProgramRun.InFreshFolder(Assembly.Load("GenericConsole"), out string folder, "hidden", "silent");
            Assert.False(string.IsNullOrWhiteSpace(output));
            Assert.Empty(Directory.GetFiles(folder, "*.bat"));
        }
    }
}
