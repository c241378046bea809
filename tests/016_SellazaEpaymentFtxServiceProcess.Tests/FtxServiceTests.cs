/*
 * Calls the FTX comm, intra and admin services directly as objects, all working on one SQLite file
 * that the static constructor resets and fills with sample partners. Contracts are shared across
 * tests, so each test gives its contracts its own numbers (F1-1, F2-1 and so on), since saving a
 * duplicate number faults. Batch tests await the Worker task that FtxCommImpl.Workers holds under
 * the batch id before they read any state, so the state they see is final. The last test hosts a
 * WCF callback service to record what a batch reports, and then makes a PFX so that SignChallenge
 * can be checked against the certificate's public key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Common.Database;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.Data;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.Implementation.ProcessLogic;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.Service.ProcessLogic;
using Sellaza.Epayment.Ftx.ServiceContracts;
using Xunit;

namespace Sellaza.Epayment.Ftx.Service.Tests
{
    // The services are created as WCF created them (parameterless constructors, the configuration
    // of this assembly: a SQLite file and a file folder), and all tests share that store, one
    // after the other. The store gets the sample partners of examples/FtxHost, as an operator
    // enters partners.
    public class FtxServiceTests
    {
        /// <summary>
        /// This runs once, before the first test. Deleting the file means every run starts from the
        /// sample partners alone.
        /// </summary>
        static FtxServiceTests()
        {
            File.Delete("ftx-tests.db");
            using (var ctx = new FtxDbContext("Data Source=ftx-tests.db", new UserInfoContent(), null))
            {
                // The SQL script holds the partners the tests look up by key, such as DEMOEBICS
                // and DEMOEBANK.
                ctx.Execute(File.ReadAllText("sample-partners.sql"));
            }
        }

        /// <summary>
        /// NewContract creates a contract for DEMOEBANK and saves it under the given number. The
        /// number has to be unique in the store.
        /// </summary>
        private static async Task<ContractDetailDTO> NewContract(string number)
        {
            var admin = new FtxAdminService();
            var contract = await admin.CreateContract("DEMOEBANK", ContractTypeDTO.SellazaEBanking, AuthModeDTO.Matrix);
            contract.Number = number;
            await admin.SaveContract(contract, false);
            return contract;
        }

        // A batch on a new contract of the partner and mode given, after the Worker that ExecuteBatch
        // started for it has ended (an EBICS contract ends at the licence check, an EBICS
        // certificate one at once: no bank is asked).
        private static async Task<Guid> NewBatch(string number, AuthModeDTO mode = AuthModeDTO.Ebics, string callbackUrl = null)
        {
            var admin = new FtxAdminService();
            var contract = await admin.CreateContract("DEMOEBICS", ContractTypeDTO.Ebics, mode);
            contract.Number = number;
            await admin.SaveContract(contract, false);
            // The batch has a single InMt940 item. When callbackUrl is given, the caller is told
            // about the batch there, as the callback test shows.
            var batchId = await new FtxCommService().ExecuteBatch(contract.Id, callbackUrl, false, new List<BatchLogItemDTO> { new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 } });
            // Awaiting the stored task waits for the Worker to end, so the batch log's state is
            // final before the caller reads it.
            await FtxCommImpl.Workers[batchId];
            return batchId;
        }

        // Partners, proxies and contracts are found by their keys.
        [Fact]
        public async Task PartnersProxiesAndContractsAreLookedUp()
        {
            var service = new FtxCommService();
            var partner = await service.GetPartner("DEMOEBICS");
            Assert.Equal("DEMOCHZZ", partner.Bic);
            // Keys.Last() depends on the order of the sample partner's auth modes, whose last
            // entry is EbicsCert.
            Assert.Equal(AuthModeDTO.EbicsCert, partner.Protocols.Single().AuthModes.Keys.Last());
            Assert.True(await service.NeedsSecureClient("DEMOEBICS", ContractTypeDTO.Ebics, AuthModeDTO.EbicsCert));
            Assert.False(await service.NeedsLocalFtx("DEMOEBICS", ContractTypeDTO.Ebics, AuthModeDTO.Ebics));

            var proxy = new ProxyDTO { Name = "proxy-f1", Host = "127.0.0.1", Port = 3128 };
            // SaveProxy fills proxy.Id, which the lookup by id then uses. Port is unsigned, hence
            // 3128u.
            await new FtxAdminService().SaveProxy(proxy);
            Assert.Equal(3128u, (await service.GetProxyByName("proxy-f1")).Port);
            Assert.Equal("proxy-f1", (await service.GetProxyById(proxy.Id)).Name);

            var contract = await NewContract("F1-1");
            // The search key includes a BIC. The number is found under DEMOCHBB but gives null
            // under DEMOCHZZ, which is the BIC of DEMOEBICS.
            Assert.Equal(contract.Id, (await service.FindContractByNo("F1-1", null, "DEMOCHBB")).Id);
            Assert.Null(await service.FindContractByNo("F1-1", null, "DEMOCHZZ"));
            Assert.Equal("Demo Bank E-Banking", (await service.GetContractById(contract.Id)).BankName);
        }

        // Get* faults for an unknown id, Find* answers null and Exists* false; a partner that does
        // not offer the protocol and mode is an error too.
        [Fact]
        public async Task UnknownIdsFaultOnGetAndAreNullOnFind()
        {
            var service = new FtxIntraService();
            var id = Guid.NewGuid();
            // Get*, Delete and ExecuteBatch fault with a ServiceExceptionDTO for an unknown key.
            // Find* returns null and Exists* returns false instead.
            await Assert.ThrowsAsync<FaultException<ServiceExceptionDTO>>(() => service.GetPartner("NONE"));
            Assert.Null(await service.FindPartner("NONE"));
            await Assert.ThrowsAsync<FaultException<ServiceExceptionDTO>>(() => service.GetContractById(id));
            Assert.Null(await service.FindContractById(id));
            Assert.False(await service.ExistsContractWithId(id));
            Assert.Null(await service.FindProxyByName("none"));
            Assert.False(await service.ExistsProxyWithId(id));
            await Assert.ThrowsAsync<FaultException<ServiceExceptionDTO>>(() => service.GetFileInfo(id));
            Assert.Null(await service.FindFileInfo(id));
            await Assert.ThrowsAsync<FaultException<ServiceExceptionDTO>>(() => service.GetFilePath(id));
            await Assert.ThrowsAsync<FaultException<ServiceExceptionDTO>>(() => service.GetBatchLogById(id));
            Assert.Null(await service.FindBatchLogById(id));
            await Assert.ThrowsAsync<FaultException<ServiceExceptionDTO>>(() => service.ExecuteBatch(id, null, false, new List<BatchLogItemDTO>()));
            await Assert.ThrowsAsync<FaultException<ServiceExceptionDTO>>(() => new FtxAdminService().DeleteContract(id));
            // DeleteContractIfExists passes quietly when the id is unknown.
            await new FtxAdminService().DeleteContractIfExists(id);
            // When the partner does not offer the mode, this fails with KeyNotFoundException
            // rather than a WCF fault.
            await Assert.ThrowsAsync<KeyNotFoundException>(() => service.NeedsSecureClient("DEMOEBICS", ContractTypeDTO.Ebics, AuthModeDTO.Matrix));
        }

        // A file is uploaded in pieces, read back in ranges, attached under tags, written by
        // the module through its path, and deleted.
        [Fact]
        public async Task FilesAreStoredAttachedAndDeleted()
        {
            var service = new FtxIntraService();
            var contract = await NewContract("F2-1");
            var parent = Guid.NewGuid();
            // Only the first 3 of the 4 bytes are stored, so 9 is dropped. The continuation adds 4
            // and 5, giving 1,2,3,4,5.
            var fileId = await service.StartUploadFile(contract.Id, Guid.Empty, "pain.xml", @"C:\out", "PAIN.XML", @"C:\OUT", "xml", false, new byte[] { 1, 2, 3, 9 }, 3);
            await service.ContinueUploadFile(fileId, new byte[] { 4, 5 }, 2);
            // DownloadFile(id, 1, 3) reads 3 bytes from offset 1, giving 2,3,4. A read of 10 bytes
            // from offset 4 stops at the end and returns just 5.
            Assert.Equal(new byte[] { 2, 3, 4 }, await service.DownloadFile(fileId, 1, 3));
            Assert.Equal(new byte[] { 5 }, await service.DownloadFile(fileId, 4, 10));
            var info = await service.GetFileInfo(fileId);
            Assert.Equal(5, info.OriginalFileSize);
            Assert.Equal("pain.xml", info.OriginalName);

            var empty = await service.CreateEmptyFile(contract.Id, Guid.Empty, "camt.xml", null, null, null, "xml");
            // The module writes the empty file through its path, and UpdateFile then reads the
            // size again: "<camt/>" is 7 bytes.
            var path = await service.GetFilePath(empty);
            File.WriteAllText(path, "<camt/>");
            await service.UpdateFile(empty);
            Assert.Equal(7, (await service.GetFileInfoInternal(empty)).OriginalFileSize);

            // Attachments hang under a parent id with a tag, and the tag filters what
            // GetAttachedFilesByTag returns.
            await service.AttachFile(parent, fileId, "send");
            await service.AttachFiles(parent, new[] { empty }, "receive");
            Assert.Equal(2, (await service.GetAttachedFiles(parent)).List.Count);
            Assert.Equal(empty, (await service.GetAttachedFilesByTag(parent, "receive")).List.Single().Id);
            Assert.Equal(path, (await service.GetAttachedFilesInternalByTag(parent, "receive")).List.Single().FilePath);
            await service.DetachFile(parent, empty);
            Assert.Empty((await service.GetAttachedFilesByTag(parent, "receive")).List);
            // Attaching a file id that does not exist faults.
            await Assert.ThrowsAsync<FaultException<ServiceExceptionDTO>>(() => service.AttachFile(parent, Guid.NewGuid(), "send"));

            // DeleteFile removes both the record and the file on disk.
            await service.DeleteFile(empty);
            Assert.Null(await service.FindFileInfo(empty));
            Assert.False(File.Exists(path));
        }

        // Reorganize deletes the old files that nothing holds and keeps the attached ones.
        [Fact]
        public async Task ReorganizeDeletesOnlyUnheldOldFiles()
        {
            var service = new FtxIntraService();
            // The second argument is a new GUID for held and Guid.Empty for loose, and only held
            // must survive.
            var held = await service.CreateEmptyFile(Guid.Empty, Guid.NewGuid(), "held.txt", null, null, null, "txt");
            var loose = await service.CreateEmptyFile(Guid.Empty, Guid.Empty, "loose.txt", null, null, null, "txt");
            // The cut-off is a minute ahead, so both new files count as old.
            await service.Reorganize(DateTime.Now.AddMinutes(1), false);
            Assert.NotNull(await service.FindFileInfo(held));
            Assert.Null(await service.FindFileInfo(loose));
        }

        // The catalogue and a contract's sessions, chosen for a payment, for data and for receiving.
        [Fact]
        public async Task SessionsAreChosenByGroupAndKind()
        {
            var service = new FtxIntraService();
            Assert.Equal(SessionGroupDTO.InAccountData, (await service.GetSessions()).List.Single(s => s.Type == SessionTypeDTO.InMt940).Group);
            var contract = await NewContract("F3-1");
            var types = new[] { SessionTypeDTO.OutEzag, SessionTypeDTO.OutEzagExp, SessionTypeDTO.OutEzagLohn, SessionTypeDTO.OutFrei, SessionTypeDTO.InMt940, SessionTypeDTO.InEsr };
            // Six sessions are saved, all allowed and all active except InEsr.
            await service.SaveContractSessions(contract.Id, types.Select(t => new SessionDTO { Type = t, Name = t.ToString(), IsAllowed = true, IsActive = t != SessionTypeDTO.InEsr }));

            Assert.Equal(6, (await service.GetSessionsByContract(contract.Id)).List.Count);
            // Each argument set selects a single payment session: (false, false, 3, 100m) gives
            // OutEzag, (true, false, 1, 10m) gives OutEzagExp, and (false, true, 1, 10m) gives
            // OutEzagLohn.
            Assert.Equal(SessionTypeDTO.OutEzag, (await service.GetSendPaymentSessions(contract.Id, false, false, 3, 100m)).List.Single().Type);
            Assert.Equal(SessionTypeDTO.OutEzagExp, (await service.GetSendPaymentSessions(contract.Id, true, false, 1, 10m)).List.Single().Type);
            Assert.Equal(SessionTypeDTO.OutEzagLohn, (await service.GetSendPaymentSessions(contract.Id, false, true, 1, 10m)).List.Single().Type);
            Assert.Equal(SessionTypeDTO.OutFrei, (await service.GetSendDataSessions(contract.Id)).List.Single().Type);
            // Only InMt940 is returned because InEsr is inactive. Once InEsr is activated and
            // saved, the receive list has two sessions.
            Assert.Equal(SessionTypeDTO.InMt940, (await service.GetReceiveDataSessions(contract.Id)).List.Single().Type);

            var session = await service.FindSession(contract.Id, SessionTypeDTO.InEsr);
            session.IsActive = true;
            await service.SaveSession(contract.Id, session);
            Assert.Equal(2, (await service.GetReceiveDataSessions(contract.Id)).List.Count);
            // InMt942Vm was never saved for this contract, so it is not found.
            Assert.Null(await service.FindSession(contract.Id, SessionTypeDTO.InMt942Vm));
        }

        // A contract is created for a partner, set up through its page, stored with the
        // values in its protocol part, and initialised through a batch.
        [Fact]
        public async Task ContractIsSetUpSavedAndInitialised()
        {
            var admin = new FtxAdminService();
            var contract = await admin.CreateContract("DEMOEBANK", ContractTypeDTO.SellazaEBanking, AuthModeDTO.Matrix);
            contract.Number = "F4-1";
            Assert.True(contract.NeedsLocalFtx);

            // The first page holds the password item. After the password is filled in and made
            // required, the next page is null, which means there are no more pages.
            var edit = await admin.GetFirstMetaDataPage(contract);
            var password = edit.CurrentPage.Items.OfType<MetaDataPasswordDTO>().Single(i => i.PropertyName == "Password");
            password.Data = "secret";
            password.IsOptional = false;
            edit = await admin.GetNextMetaDataPage(edit);
            Assert.Null(edit.CurrentPage);
            Assert.Equal(InitStateDTO.Unknown, await admin.SaveContractExt(contract, edit.MetaData, false));

            // GetContract returns the protocol-specific part, which carries the password and wraps
            // the general contract.
            var part = (SellazaEBankingEMatrixContractDTO)await new FtxIntraService().GetContract(contract.Id);
            Assert.Equal("secret", part.Password);
            Assert.Equal("F4-1", part.Contract.Number);
            Assert.Equal("secret", (await admin.GetMetaData(contract.Id)).List.Single().Items.OfType<MetaDataPasswordDTO>().Single().Data);

            var twin = await admin.CreateContract("DEMOEBANK", ContractTypeDTO.SellazaEBanking, AuthModeDTO.Matrix);
            twin.Number = "F4-1";
            // A second contract under the same number faults when it is saved.
            await Assert.ThrowsAsync<FaultException<ServiceExceptionDTO>>(() => admin.SaveContract(twin, false));

            // The initialisation batch runs the Worker; an EBICS contract's ends failed at the
            // licence check, and once the module reports it done, the contract is initialised.
            var ebics = await admin.CreateContract("DEMOEBICS", ContractTypeDTO.Ebics, AuthModeDTO.Ebics);
            ebics.Number = "F4-2";
            await admin.SaveContract(ebics, false);
            // StartInitContract returns the batch log id and the page that ContinueInitContract
            // takes.
            var init = await admin.StartInitContract(ebics.Id);
            await FtxCommImpl.Workers[init.LogId];
            var intra = new FtxIntraService();
            Assert.Equal(SessionTypeDTO.XInit, (await intra.GetBatchLogItemListByBatchLog(init.LogId)).List.Single().Type);
            // The contract's init state follows the batch log. It is Failed while the Worker's log
            // is Failed, and it turns Ok once the log is saved as Done.
            var result = await admin.ContinueInitContract(ebics.Id, init.MetaPage, null, null);
            Assert.Equal(InitStateDTO.Failed, result.Contract.InitState);
            Assert.Equal(ExecStateDTO.Failed, result.MetaPage.Items.OfType<MetaDataActivityDTO>().Single().State);
            var batchLog = await intra.GetBatchLogInternalById(init.LogId);
            batchLog.State = ExecStateDTO.Done;
            await intra.SaveBatchLog(batchLog);
            result = await admin.ContinueInitContract(ebics.Id, init.MetaPage, null, null);
            Assert.Equal(InitStateDTO.Ok, result.Contract.InitState);
            Assert.Equal(ExecStateDTO.Done, result.MetaPage.Items.OfType<MetaDataActivityDTO>().Single().State);
            Assert.Equal(InitStateDTO.Ok, (await admin.GetContractById(ebics.Id)).InitState);
        }

        // ExecuteBatch starts the comm module's Worker for the batch; a contract whose protocol
        // it does not support ends the batch failed, with the reason in the module's log, and the
        // batch log answers the times it was created and changed.
        [Fact]
        public async Task ExecuteBatchRunsTheWorkerToTheEnd()
        {
            var comm = new FtxCommService();
            // For an EbicsCert contract the Worker throws NotSupportedException, whose default
            // message the log must contain.
            var batchId = await NewBatch("F5-1", AuthModeDTO.EbicsCert);
            var batchLog = await comm.GetBatchLogById(batchId);
            Assert.Equal(ExecStateDTO.Failed, batchLog.State);
            Assert.True(batchLog.CreatedAt > DateTime.Now.AddMinutes(-5) && batchLog.ModifiedAt >= batchLog.CreatedAt);
            // CommModuleLog.txt is written in the working directory.
            var log = File.ReadAllText("CommModuleLog.txt");
            Assert.Contains("Specified method is not supported.", log);
            Assert.Contains("HandleEbics (Sellaza.Epayment.Ftx.InternalContracts.EbicsCertificateContractDTO", log);
            // The newest batch, sorted by CreatedAt descending with skip 0 and take 1, is this one
            // because the tests run one after the other.
            Assert.Equal(batchId, (await comm.GetBatchLogList("CreatedAt desc", 0, 1)).List.Single().Id);
        }

        // A required value left empty keeps the page and marks it.
        [Fact]
        public async Task NextPageStaysOnAMissingRequiredValue()
        {
            var admin = new FtxAdminService();
            var contract = await admin.CreateContract("DEMOEBANK", ContractTypeDTO.SellazaEBanking, AuthModeDTO.Matrix);
            var edit = await admin.GetFirstMetaDataPage(contract);
            // The password is made required but left empty.
            edit.CurrentPage.Items.OfType<MetaDataPasswordDTO>().Single().IsOptional = false;
            edit = await admin.GetNextMetaDataPage(edit);
            Assert.True(edit.CurrentPage.HasValidationErrors);
            Assert.NotNull(edit.CurrentPage.Items.OfType<MetaDataPasswordDTO>().Single().ValidationError);
        }

        // Lists are sorted by the named property and paged; an unknown property is a fault.
        [Fact]
        public async Task ProxyListIsSortedAndPaged()
        {
            var admin = new FtxAdminService();
            foreach (var name in new[] { "page-b", "page-c", "page-a" })
            {
                await admin.SaveProxy(new ProxyDTO { Name = name, Host = "127.0.0.1" });
            }
            // With (0, 0) the whole list comes back, since the three page-* proxies appear among
            // the others.
            var names = (await admin.GetProxyList("Name desc", 0, 0)).List.Select(p => p.Name).Where(n => n.StartsWith("page-")).ToList();
            Assert.Equal(new[] { "page-c", "page-b", "page-a" }, names);
            var all = (await admin.GetProxyList("Name", 0, 0)).List;
            // (1, 2) skips one and takes two, matching the same slice of the full list sorted by
            // Name.
            Assert.Equal(all.Skip(1).Take(2).Select(p => p.Id), (await admin.GetProxyList("Name", 1, 2)).List.Select(p => p.Id));
            await Assert.ThrowsAsync<FaultException<ServiceExceptionDTO>>(() => admin.GetProxyList("Colour", 0, 0));

            var proxy = all.First();
            // Deleting the same proxy a second time faults.
            await admin.DeleteProxy(proxy.Id);
            await Assert.ThrowsAsync<FaultException<ServiceExceptionDTO>>(() => admin.DeleteProxy(proxy.Id));
        }

        // The module asks (NeedUserInput) and waits (intra GetUserInput); the user's client
        // reads the question and answers it (comm GetUserInput, SaveUserInput).
        [Fact]
        public async Task UserInputGoesFromTheBatchToTheUserAndBack()
        {
            var batchId = await NewBatch("F6-1");
            var intra = new FtxIntraService();
            var comm = new FtxCommService();
            // With no question pending, SaveUserInput returns false.
            Assert.False(await comm.SaveUserInput(batchId, new MetaXchangeDTO()));

            var page = new MetaDataPageDTO { PageName = "Tan", Title = "TAN", Items = new List<MetaDataBaseDTO> { new MetaDataStringDTO { PropertyName = "Tan" } } };
            // The semaphore text travels with the question to the user's client, and the batch
            // state becomes WaitInput.
            await intra.NeedUserInput(batchId, page, new MetaDataButtonsDTO(), "sem-1");
            Assert.Equal(ExecStateDTO.WaitInput, (await comm.GetBatchLogById(batchId)).State);
            // The intra call is held without awaiting, and it only completes once the comm side
            // saves the answer. It is made on a new service instance, so the waiting does not
            // depend on one service object.
            var waiting = new FtxIntraService().GetUserInput(batchId);

            var question = await comm.GetUserInput(batchId);
            Assert.Equal("sem-1", question.Semaphore);
            ((MetaDataStringDTO)question.MetaPage.Items[0]).Data = "123456";
            Assert.True(await comm.SaveUserInput(batchId, question));

            // The answer carries the entered TAN, the state moves to RunAttended, and the question
            // is gone, so GetUserInput now gives null.
            var answer = await waiting;
            Assert.Equal("123456", ((MetaDataStringDTO)answer.MetaPage.Items[0]).Data);
            Assert.Equal(ExecStateDTO.RunAttended, (await comm.GetBatchLogById(batchId)).State);
            Assert.Null(await comm.GetUserInput(batchId));
        }

        // The batch's caller hears at its callback URL of the new batch, of how its Worker
        // ended, of its waiting for input and that it still runs; a challenge is signed with the key of a PFX file.
        [Fact]
        public async Task CallbacksReachTheCallersUrl()
        {
            var url = "http://127.0.0.1:" + FreePort() + "/FtxCallback/";
            var callbacks = new Callbacks();
            // The host is given the Callbacks instance itself, which requires
            // InstanceContextMode.Single on the class.
            using (var host = new ServiceHost(callbacks, new Uri(url)))
            {
                host.AddServiceEndpoint(typeof(IFtxCallbackService), new BasicHttpBinding(), string.Empty);
                host.Open();
                var batchId = await NewBatch("F7-1", AuthModeDTO.Ebics, url);
                var intra = new FtxIntraService();
                await intra.NeedUserInput(batchId, new MetaDataPageDTO { Items = new List<MetaDataBaseDTO>() }, null, "sem");
                await intra.BatchStillRunning(batchId);
                // The list follows the order of the calls: the new batch, the Worker ending
                // failed, the wait for input, and the still-running report. Each 1 is the single
                // item.
                Assert.Equal(new[] { "New 1", "Failed 1", "WaitInput 1", "Running 1" }, callbacks.Heard);
            }

            // The PFX file is made by openssl, as a user would make it.
            foreach (var arguments in new[] { "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 1 -subj /CN=ftx-test",
                                               "pkcs12 -export -in cert.pem -inkey key.pem -out challenge.pfx -passout pass:pw -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1" })
            {
                // Standard error is read to its end before WaitForExit so that a full pipe cannot
                // stop openssl. The exit codes are not checked.
                using (var openssl = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }))
                {
                    openssl.StandardError.ReadToEnd();
                    openssl.WaitForExit();
                }
            }
            // SignChallenge returns Base64. The check below verifies it with the certificate's
            // public key, using SHA-256 over the UTF-8 bytes of the challenge.
            var signature = await new FtxIntraService().SignChallenge("challenge-1", Path.GetFullPath("challenge.pfx"), "pw");
            var key = (RSACryptoServiceProvider)new X509Certificate2(Path.GetFullPath("challenge.pfx"), "pw").PublicKey.Key;
            Assert.True(key.VerifyData(Encoding.UTF8.GetBytes("challenge-1"), "SHA256", Convert.FromBase64String(signature)));
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        public class Callbacks : IFtxCallbackService
        {
            /// <summary>
            /// The callback calls fill Heard, and the test reads it once the calls have returned.
            /// </summary>
            public readonly List<string> Heard = new List<string>();

            public Task BatchLogStateChanged(BatchLogDTO batch, IEnumerable<BatchLogItemDTO> items)
            {
                Heard.Add(batch.State + " " + items.Count());
                return Task.CompletedTask;
            }

            public Task BatchStillRunning(Guid batchId, IEnumerable<Guid> items)
            {
                Heard.Add("Running " + items.Count());
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick a port, and the listener is stopped so the callback
        /// host can open that port.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
