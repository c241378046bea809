/*
 * Drives FinnovaStandardJob and SellazaEBankingMTanJob through SetData, the login check,
 * ExecLogin, one batch item and logout, with FtxIntraFake answering the service calls and Bank
 * answering each HTTP post through a function the test sets. The constructor registers the service
 * handlers, and the user dialog is split across two of them: NeedUserInput keeps the question, and
 * GetUserInput fills it from the _userAnswers queue. A test must therefore enqueue one answer for
 * every question the job asks. xUnit builds a new instance for each test, so the folder, bank,
 * queue, batch log and item are never shared between tests, and Dispose removes the folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova;
using Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking;
using Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEbanking;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Xunit;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Tests
{
    /// <summary>
    /// Finnova and SellazaEBanking jobs as the Worker runs them: SetData, login, one item, logout,
    /// against a bank that answers each request from the test: the cases the bank stand-ins'
    /// batches (BanksCTests) don't reach.
    /// </summary>
    public class BankLoginTests : IDisposable
    {
        private readonly TestFolder _folder = new TestFolder();
        private readonly FtxIntraFake _intra = new FtxIntraFake();
        private readonly Bank _bank = new Bank();
        /// <summary>
        /// GetUserInput takes answers in FIFO order, one per question; if a job asks more often
        /// than answers were enqueued, Dequeue throws InvalidOperationException.
        /// </summary>
        private readonly Queue<string> _userAnswers = new Queue<string>();
        private readonly BatchLogDTO _batchLog = new BatchLogDTO { Id = Guid.NewGuid(), LogId = Guid.NewGuid() };
        /// <summary>
        /// Starts as an InMt940 item with no files; LoginAndRunItem executes it, so its State shows
        /// whether the download ran.
        /// </summary>
        private readonly BatchLogItemDTO _item = new BatchLogItemDTO { Id = Guid.NewGuid(), Type = SessionTypeDTO.InMt940, FileIds = new List<Guid>() };

        public BankLoginTests()
        {
            // Captured by both handlers: NeedUserInput must run before GetUserInput, or
            // GetUserInput dereferences null.
            MetaXchangeDTO asked = null;
            // The page and buttons are taken from the call's arguments by position (a[1], a[2]).
            _intra.On("NeedUserInput", a => { asked = new MetaXchangeDTO { MetaPage = (MetaDataPageDTO)a[1], Buttons = (MetaDataButtonsDTO)a[2] }; return FtxIntraFake.Done(); });
            _intra.On("GetUserInput", a =>
            {
                // null is the user pressing Cancel; any other answer fills every field.
                var answer = _userAnswers.Dequeue();
                // Only the top-level string fields of the page are filled; fields nested inside
                // groups keep their values.
                foreach (var field in asked.MetaPage.Items.OfType<MetaDataStringDTO>())
                {
                    field.Data = answer;
                }
                // A null answer presses Cancel, anything else presses the default button.
                asked.Buttons.Data = answer == null ? asked.Buttons.Cancel : asked.Buttons.Default;
                return FtxIntraFake.Done(asked);
            });
            // Every tag lookup returns an empty list, so the job finds no attached files.
            _intra.On("GetAttachedFilesByTag", a => FtxIntraFake.Done(new ListResult<FileInfoDTO> { List = new List<FileInfoDTO>() }));
            _intra.On("CreateEmptyFile", a => FtxIntraFake.Done(Guid.NewGuid()));
            // Each file id maps to its own path "store-<id>" in the test folder, so files written
            // by the job never overwrite each other.
            _intra.On("GetFilePath", a => FtxIntraFake.Done(_folder.PathOf("store-" + a[0])));
            _intra.On("GetFileInfo", a => FtxIntraFake.Done(new FileInfoDTO { Id = (Guid)a[0], OriginalFileSize = 10 }));
            // These saves succeed without storing anything; the tests read results from _item and
            // the bank's requests instead.
            foreach (var save in new[] { "AttachFile", "UpdateFile", "SaveBatchLog", "SaveBatchLogItem", "SaveContractSessions" })
            {
                _intra.On(save, a => FtxIntraFake.Done());
            }
        }

        public void Dispose()
        {
            _folder.Dispose();
        }

        /// <summary>The bank: records each request and answers it with the test's function.</summary>
        private class Bank : IHttpWebRequest
        {
            /// <summary>
            /// Every Post is appended in call order; the multibank test compares this list with the
            /// expected sequence of requests.
            /// </summary>
            public readonly List<XHttpWebRequestPar> Requests = new List<XHttpWebRequestPar>();
            /// <summary>
            /// Must be set before the job posts, otherwise Post throws NullReferenceException.
            /// </summary>
            public Func<XHttpWebRequestPar, string> Answer;

            public Task<XHttpWebResponse> Post(XHttpWebRequestPar request)
            {
                Requests.Add(request);
                // Only XmlData is filled in the response; the body is whatever Answer returns for
                // that request.
                return Task.FromResult(new XHttpWebResponse { XmlData = Answer(request) });
            }

            /// <summary>
            /// Every other route throws, so a job that uses anything but Post(XHttpWebRequestPar)
            /// fails the test instead of reaching the network.
            /// </summary>
            public Task<XHttpWebResponse> PostWithCustomHttpCodes(XHttpWebRequestPar request) { throw new NotSupportedException(); }
            public void Get(string url, string vars, out string responseText) { throw new NotSupportedException(); }
            public Task<XHttpWebResponse> Get(string url, string vars) { throw new NotSupportedException(); }
            public Task<XHttpWebResponse> Get(XHttpWebRequestPar request) { throw new NotSupportedException(); }
            public void Post(string protocol, string dns, int port, string pathValue, string buffer, out string responseText) { throw new NotSupportedException(); }
            public Task<XHttpWebResponse> Put(XHttpWebRequestPar request) { throw new NotSupportedException(); }
            public Task<XHttpWebResponse> Delete(string url) { throw new NotSupportedException(); }
            public Task<XHttpWebResponse> Delete(XHttpWebRequestPar request) { throw new NotSupportedException(); }
        }

        /// <summary>The platform helpers of 018, with the bank in place of the web.</summary>
        private class Platform : IHelperManager
        {
            /// <summary>
            /// Every member is forwarded to these helpers except HttpWebRequest, which returns the
            /// test's bank.
            /// </summary>
            private readonly IHelperManager _helpers;
            private readonly IHttpWebRequest _bank;

            public Platform(IHelperManager helpers, IHttpWebRequest bank)
            {
                _helpers = helpers;
                _bank = bank;
            }

            public IConfigManager ConfigManager { get { return _helpers.ConfigManager; } }
            public IFileManager FileManager { get { return _helpers.FileManager; } }
            public IFolderManager FolderManager { get { return _helpers.FolderManager; } }
            public INotificationManager NotificationManager { get { return _helpers.NotificationManager; } }
            public IFileSharing FileSharing { get { return _helpers.FileSharing; } }
            public IHttpWebRequest HttpWebRequest { get { return _bank; } }
            public ILogManager LogManager { get { return _helpers.LogManager; } }
            public ICryptoManager CryptoManager { get { return _helpers.CryptoManager; } }
            public IUbsUsbManager UbsUsbManager { get { return _helpers.UbsUsbManager; } }
            public IXEbicsManager EbicsManager { get { return _helpers.EbicsManager; } }
            public IAvaloqManager AvaloqManager { get { return _helpers.AvaloqManager; } }
            public IMbsipManager MbsipManager { get { return _helpers.MbsipManager; } }
            public IXEbicsTestManager GetXEbicsTestManager(string ebicsMessage) { return _helpers.GetXEbicsTestManager(ebicsMessage); }
            public IEvvizaExtensions EvvizaExtensions { get { return _helpers.EvvizaExtensions; } }
            public IDirectNetWebExtensions DirectNetWebExtensions { get { return _helpers.DirectNetWebExtensions; } }
            public IFileCompression FileCompression { get { return _helpers.FileCompression; } }
        }

        private IHelperManager PlatformWithBank()
        {
            // Wraps the test folder's platform, so files and logs still go to the folder while
            // HTTP goes to _bank.
            return new Platform(_folder.Platform, _bank);
        }

        private ContractDetailDTO Contract(string bankId, AuthModeDTO authMode)
        {
            // The Number "4711" reappears in the multibank login request as CID_NUM=4711.
            return new ContractDetailDTO { Id = Guid.NewGuid(), Number = "4711", BankId = bankId, Sessions = new List<SessionDTO>(), AuthMethod = new AuthenticationMethodDTO { Type = authMode } };
        }

        /// <summary>
        /// SetData must come first because the job needs the service, log, batch, item and contract
        /// before it can decide whether a login is needed. The item and logout run only when the
        /// login returns IspContinue, so a cancelled login leaves the bank with no download or
        /// logout request.
        /// </summary>
        private async Task<ExeResult> LoginAndRunItem(JobBase job, ContractDetailDTO contract)
        {
            await job.SetData(_intra.Service, _folder.Log, _batchLog, _item, contract, "de", LogType.LogByBatchLogId);
            Assert.True(await job.IsLoginRequiredTask());
            var login = await job.ExecLogin(_item);
            if (login.Status == ExeStatus.IspContinue)
            {
                await job.ExecuteBatchLogItem(_item);
                await job.ExecLogout();
            }
            return login;
        }

        /// <summary>
        /// Returns the FUNCTION parameter of the request's query. For example, with
        /// "...?A=1&amp;FUNCTION=LOGON_STEPONE" the query splits into "?A=1" and
        /// "FUNCTION=LOGON_STEPONE", which yields "LOGON_STEPONE". When FUNCTION is the first
        /// parameter, the leading "?" stays in the key part and does not change the value. A URL
        /// without FUNCTION makes First throw.
        /// </summary>
        private static string Function(XHttpWebRequestPar request)
        {
            var query = new Uri(request.Url).Query;
            return query.Split('&').First(p => p.Contains("FUNCTION=")).Split('=')[1];
        }

        // Finnova (bank 445, the mTAN login): Cancel on the code question ends the login.
        [Fact]
        public async Task FinnovaEndsTheLoginWhenTheUserCancelsTheCode()
        {
            // No session yet (the account overview is refused), the password accepted, the code asked.
            _bank.Answer = r => Function(r) == "LOGON_STEPONE" ? "<STATUS>I0000</STATUS><ERR_MSG>ok</ERR_MSG><TOKENTYPE>M_TAN</TOKENTYPE>" : "<STATUS>E0001</STATUS><ERR_MSG>keine Session</ERR_MSG>";
            // The single null answer makes GetUserInput press Cancel on the code question.
            _userAnswers.Enqueue(null);
            _item.Type = SessionTypeDTO.InEsr;
            var contract = Contract("445", AuthModeDTO.MTan);
            var cancelled = await LoginAndRunItem(new FinnovaStandardJob(PlatformWithBank(), new FinnovaStandardContractDTO { Contract = contract, Password = "geheim" }), contract);
            // IspTerminate also means LoginAndRunItem skipped the item and the logout.
            Assert.Equal(ExeStatus.IspTerminate, cancelled.Status);
            Assert.Contains("Session cancelled by the user!", cancelled.Result.ResultDescription);
        }

        // The multibank (ServerType 3) logs in through the offline tool and fetches from its Url.
        [Fact]
        public async Task SellazaEBankingMultibankLogsInThroughTheOfflineTool()
        {
            // Is false until an offline tool post starts with "TAN0=12345". The password post sets
            // it back to false, and the TAN post sets it to true, so sessionstatus reports
            // ErrorCode 1 before the TAN and 0 after it.
            var loggedIn = false;
            _bank.Answer = r =>
            {
                if (r.Url.EndsWith("/offlinetool/"))
                {
                    loggedIn = r.Message.StartsWith("TAN0=12345");
                    return "<Response><ErrorCode>0</ErrorCode><AuthType>4</AuthType></Response>";
                }
                if (r.Url.EndsWith("/sessionstatus"))
                {
                    return "<Response><ErrorCode>" + (loggedIn ? 0 : 1) + "</ErrorCode></Response>";
                }
                // Every other URL, which covers the download and the logout, gets a successful
                // answer carrying ":20:A" as its export data.
                return "<Response><ErrorCode>0</ErrorCode><EXPORT_DATA>:20:A</EXPORT_DATA></Response>";
            };

            // The one answer fills every string field of the TAN question with 12345, which is
            // what the TAN0 post must carry.
            _userAnswers.Enqueue("12345");
            var multibank = Contract("80001", AuthModeDTO.MTan);
            var login = await LoginAndRunItem(new SellazaEBankingMTanJob(PlatformWithBank(), new SellazaEBankingStandardContractDTO { Contract = multibank, Password = "geheim" }), multibank);
            Assert.Equal(ExeStatus.IspContinue, login.Status);
            // The expected order is session check, password post, TAN post, MT940 download,
            // logout. The GET has an empty message, which leaves the trailing space.
            Assert.Equal(new[]
            {
                "GET https://ebanking.multibank-group.example/root/extras/sessionstatus ",
                "POST https://ebanking.multibank-group.example/offlinetool/ lang=de&CID_NUM=4711&PWD=%67%65%68%65%69%6D",
                "POST https://ebanking.multibank-group.example/offlinetool/ TAN0=12345",
                "POST https://ebanking.multibank-group.example/root/datatransfer/mt940download?MT940AccountNumber=all&MT940DataType=newMT940&Download=Abholen&output=xml ",
                "POST https://ebanking.multibank-group.example/root/extras/logout/ logout"
            }, _bank.Requests.Select(r => r.Method.ToString().ToUpper() + " " + r.Url + " " + r.Message));
            // Done shows that ExecuteBatchLogItem completed the download after the login.
            Assert.Equal(ItemExecStateDTO.Done, _item.State);
        }
    }
}
