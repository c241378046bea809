using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Sellaza.Epayment.Common.Database;
using Sellaza.Epayment.Ftx.Data;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.Implementation.ProcessLogic;
using Sellaza.Epayment.Ftx.Service.ProcessLogic;
using Xunit;
using ZalviRia;

namespace Sellaza.Epayment.Ftx.CommModule.Tests
{
    // The Worker runs a batch as the FTX service hands it over: 016's FtxIntraService over a
    // SQLite store (this assembly's configuration) with the sample partners of examples/FtxHost.
    public class WorkerTests
    {
        private const string Store = "Data Source=ftx020-tests.db";

        static WorkerTests()
        {
            File.Delete("ftx020-tests.db");
            using (var ctx = new FtxDbContext(Store, new UserInfoContent(), null))
            {
                ctx.Execute(File.ReadAllText("sample-partners.sql"));
            }
        }

        // The EBICS job stops at its licence check; the batch ends failed with the FS003
        // message in the batch log's file and in the item's detail info.
        [Fact]
        public async Task EbicsBatchStopsAtTheLicenceCheck()
        {
            var admin = new FtxAdminService();
            var contract = await admin.CreateContract("DEMOEBICS", ContractTypeDTO.Ebics, AuthModeDTO.Ebics);
            contract.Number = "B5-1";
            await admin.SaveContract(contract, false);

            var comm = new FtxCommService();
            var logId = await new FtxIntraService().CreateEmptyFile(contract.Id, Guid.Empty, "batch.log", null, null, null, "LOG");
            var batch = new BatchLogDTO { Id = Guid.NewGuid(), ContractId = contract.Id, LogId = logId };
            await comm.ExecuteBatchLog(batch, new List<BatchLogItemDTO> { new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 } });

            // ExecuteBatchLog started the Worker for the batch, as the service does.
            await FtxCommImpl.Workers[batch.Id];
            var intra = new FtxIntraService(string.Empty, batch.Id, Store, "de-CH");

            Assert.Equal(ExecStateDTO.Failed, (await comm.GetBatchLogById(batch.Id)).State);
            Assert.Contains("Das Recht ist eingeschränkt", File.ReadAllText(await intra.GetFilePath(logId)));
            Assert.Contains("(FS003)", File.ReadAllText(await intra.GetFilePath(logId)));
            Assert.Contains("(FS003)", (await comm.GetBatchLogItemListByBatchLog(batch.Id)).List.Single().DetailInfo);
        }

        // A run that fails at a service call (here every call of the intra service fails) leaves
        // its contract free: the next run for the contract runs again instead of returning at once.
        [Fact]
        public async Task AFailedRunLeavesTheContractFree()
        {
            var intra = new FtxIntraFake();
            var worker = new Worker(new ZalviRiaManager(), intra.Service);
            var batch = new BatchLogDTO { Id = Guid.NewGuid(), ContractId = Guid.NewGuid(), LogId = Guid.NewGuid() };

            await Assert.ThrowsAnyAsync<Exception>(() => worker.Run(batch, "de-CH"));
            intra.Calls.Clear();
            await Assert.ThrowsAnyAsync<Exception>(() => worker.Run(batch, "de-CH"));

            Assert.Contains(intra.Calls, c => c.Key == "GetFilePath");
        }
    }
}
