/*
 * Checks that BaseService's wrappers pass a step's or a fetch's result through unchanged and turn
 * a thrown exception into a fatal result with code 99 and its message, logged to the test folder.
 * The nested Service class exposes two wrappers for the test.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs;
using Xunit;

namespace Sellaza.Epayment.Ftx.CommModule.Tests
{
    public class BaseServiceTests : IDisposable
    {
        /// <summary>
        /// Supplies the platform and log the service uses; disposed after each test.
        /// </summary>
        private readonly TestFolder _folder = new TestFolder();

        public void Dispose()
        {
            _folder.Dispose();
        }

        /// <summary>A bank service of the test whose steps go through the base class's wrappers.</summary>
        private class Service : BaseService
        {
            public Service(TestFolder folder) : base(null, folder.Platform, folder.Log, LogType.LogByBatchLogId)
            {
            }

            public Task<ExeResult> Step(Func<Task<ExeResult>> step)
            {
                return ExecuteHandledTask(() => step(), "Step", FtxLogger, LogType);
            }

            public Task<DataResult<string>> Fetch(Func<Task<string>> fetch)
            {
                return ExecuteHandledDataTask(() => fetch(), "guid-1", "Fetch", FtxLogger, LogType);
            }
        }

        [Fact]
        public async Task AFailingStepBecomesALoggedFatalResult()
        {
            var service = new Service(_folder);

            var ok = await service.Step(() => Task.FromResult(new ExeResult { Status = ExeStatus.IspNoMoreData }));
            Assert.Equal(ExeStatus.IspNoMoreData, ok.Status);

            // The lambda throws as soon as it is called, before any task exists, and the wrapper
            // still returns a result.
            var failed = await service.Step(() => { throw new InvalidOperationException("Bank weg"); });
            Assert.Equal(ExeStatus.IspFatalError, failed.Status);
            Assert.Equal(99, failed.Result.ResultCode);
            Assert.Contains("Bank weg", failed.Result.ResultDescription);

            var data = await service.Fetch(() => Task.FromResult("MT940"));
            Assert.Equal(0, data.Result.ResultCode);
            Assert.Equal("MT940", data.Data);
            // A failed fetch gives code 99 and null data.
            var noData = await service.Fetch(() => { throw new TimeoutException(); });
            Assert.Equal(99, noData.Result.ResultCode);
            Assert.Null(noData.Data);

            // The failed step is logged as FATAL in the folder's batch.log.
            Assert.Contains("|FATAL|Exception in Step", File.ReadAllText(_folder.PathOf("batch.log")));
        }
    }
}
