/*
 * Checks that FtxLogManager sends each LogType to its own file, and what happens without a batch
 * log name. The batch log goes to batch.log and the application log to CommModuleLog.txt, both in
 * the test folder. The temporary log goes to CommModuleTempLog.txt in the system temp folder, and
 * it can be appended to the batch log and then deleted.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Xunit;

namespace Sellaza.Epayment.Ftx.CommModule.Tests
{
    public class FtxLogManagerTests : IDisposable
    {
        private readonly TestFolder _folder = new TestFolder();

        public void Dispose()
        {
            _folder.Dispose();
        }

        [Fact]
        public async Task EachLogTypeWritesToItsOwnFile()
        {
            var log = _folder.Log;
            var tempLog = Path.Combine(Path.GetTempPath(), "CommModuleTempLog.txt");
            // A fresh id in every message tells this run's lines apart, because the temporary log
            // lies outside the test folder and may hold older lines.
            var mark = Guid.NewGuid().ToString();

            Assert.True(await log.InfoTask(LogType.LogByBatchLogId, "Batch {0}", mark));
            Assert.True(await log.ErrorTask(LogType.Application, "App " + mark));
            Assert.True(await log.DebugTask(LogType.Temporary, "Temp " + mark));

            var batchLines = File.ReadAllLines(_folder.PathOf("batch.log"));
            Assert.Single(batchLines);
            // Each line holds a timestamp (year, month and day joined by dots, then the time to
            // milliseconds), the level and the formatted message, separated by |.
            Assert.Matches(@"^\d{4}\.\d{2}\.\d{2}-\d{2}:\d{2}:\d{2}\.\d{3}\|INFO\|Batch " + mark + "$", batchLines[0]);
            Assert.Contains("|ERROR|App " + mark, File.ReadAllText(_folder.PathOf("CommModuleLog.txt")));
            Assert.Contains("|DEBUG|Temp " + mark, File.ReadAllText(tempLog));

            // The temporary log is handed on to the batch log, then removed.
            Assert.True(await log.AppendAllTextFromTempLogTask());
            Assert.Contains("|DEBUG|Temp " + mark, File.ReadAllText(_folder.PathOf("batch.log")));
            Assert.True(await log.DeleteTempLogTask());
            Assert.False(File.Exists(tempLog));
        }

        [Fact]
        public async Task WithoutBatchLogNameNothingIsWrittenAndUnknownTypesFail()
        {
            // Built from the platform alone, this manager has no batch log name.
            var log = new FtxLogManager(_folder.Platform);

            // Without that name, batch log writes report false and write nothing, so the folder
            // stays empty.
            Assert.False(await log.FatalTask(LogType.LogByBatchLogId, "lost"));
            await log.WriteLog("lost too");
            Assert.Empty(Directory.GetFiles(_folder.Root));
            // An unknown LogType throws NotSupportedException, and a format that refers to more
            // arguments than were given throws FormatException.
            await Assert.ThrowsAsync<NotSupportedException>(() => log.InfoTask((LogType)42, "x"));
            await Assert.ThrowsAsync<FormatException>(() => log.InfoTask(LogType.Application, "{1}", "only one"));
        }
    }
}
