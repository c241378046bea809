/*
 * Builds per-bank e-banking connection parameters and, for each batch log item, runs the session
 * handler that matches the item's session type, then records the outcome. SetData must run before
 * ExecuteBatchLogItem, because it fills the SellazaEbankingParams and FileManager fields that
 * every handler is built from. GetSellazaEbankingParams starts from hard-coded values chosen by a
 * numeric bank id, may override them from the profile file ".\isclnt.config.txt", and then adds
 * proxy settings. SaveSellazaEBankingSessions picks a list of session codes by the same bank id
 * and passes it to SaveSessions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking.SessionTypes;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking
{
    /// <summary>
    /// Abstract base for the e-banking jobs. It keeps the bank parameters and file manager as
    /// shared state, and every handler created in GetSessionHandler receives them.
    /// </summary>
    public abstract class SellazaEBankingBaseJob : JobBase
    {
        /// <summary>
        /// Stays null until SetData completes. Every handler except InitHandler is built with this
        /// instance, so changes to it are seen by those handlers.
        /// </summary>
        protected SellazaEbankingParams SellazaEbankingParams;
        /// <summary>
        /// Created in SetData. Among the handlers in GetSessionHandler, only DtaUploadHandler is
        /// given it.
        /// </summary>
        protected FileManager FileManager;

        protected SellazaEBankingBaseJob(IHelperManager specificPlatform)
            : base(specificPlatform)
        {
        }

        /// <summary>
        /// Order matters here: the base call receives the contract detail, and
        /// GetSellazaEbankingParams then reads ContractDetailDto.BankId. FileManager is created
        /// last, from the same platform, service, logger and log type.
        /// </summary>
        public override async Task SetData(IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, BatchLogDTO batchLog, BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetailDto, string languageCode, LogType logType)
        {
            await base.SetData(ftxIntraService, ftxLogger, batchLog, batchLogItem, contractDetailDto, languageCode, logType);

            // The software code and version are passed on so that GetSellazaEbankingParams can
            // build a UserAgent of the form "code/version". This happens only when the config
            // override ends with ServerType 4.
            SellazaEbankingParams = await GetSellazaEbankingParams(GetSwCode(), GetSwVersion());
            FileManager = new FileManager(SpecificPlatform, ftxIntraService, ftxLogger, logType);
        }

        /// <summary>
        /// Returns a fixed string. GetSellazaEbankingParams uses it as the first half of the
        /// UserAgent.
        /// </summary>
        internal override string GetSwCode()
        {
            return "SNOW 0.0.1Beta";
        }

        /// <summary>
        /// Returns a fixed string. GetSellazaEbankingParams uses it as the second half of the
        /// UserAgent.
        /// </summary>
        internal override string GetSwVersion()
        {
            return "3.0.0.0";
        }

        /// <summary>
        /// Creates a new handler on every call. Any session type not listed falls through the
        /// switch and yields null, which ExecuteBatchLogItem reports as an unsupported session
        /// type. Several types share one handler class: for example, InMtXxx and InLsvPlusEsr both
        /// get LsvPlusEsrDownloadHandler, and OutDtaOhne and OutDta both get DtaUploadHandler.
        /// </summary>
        private ISessionHandler GetSessionHandler(SessionTypeDTO sessionType)
        {
            ISessionHandler sessionHandler = null;

            switch (sessionType)
            {
                // download sessions
                case SessionTypeDTO.InMt940:
                    // Download handlers take the platform first and the intra service second.
                    // Upload and init handlers take them in the reverse order.
                    sessionHandler = new Mt940DownloadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, SellazaEbankingParams);
                    break;

                case SessionTypeDTO.InEsr:
                    sessionHandler = new EsrDownloadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, SellazaEbankingParams);
                    break;

                case SessionTypeDTO.InMtXxx:
                case SessionTypeDTO.InLsvPlusEsr:
                    sessionHandler = new LsvPlusEsrDownloadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, SellazaEbankingParams);
                    break;

                // upload sessions
                case SessionTypeDTO.OutDtaOhne:
                case SessionTypeDTO.OutDta:
                    sessionHandler = new DtaUploadHandler(FtxIntraService, SpecificPlatform, FtxLogger, LogType, FileManager, SellazaEbankingParams);
                    break;

                // others sessions
                case SessionTypeDTO.InEDoc:
                    // InEDoc gets the same handler class as the MT and message types grouped below
                    // it.
                    sessionHandler = new CommonDownloadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, SellazaEbankingParams);
                    break;

                case SessionTypeDTO.InMt571:
                case SessionTypeDTO.InMt515:
                case SessionTypeDTO.InMt535:
                case SessionTypeDTO.InMt536:
                case SessionTypeDTO.InBankdocCat:
                case SessionTypeDTO.InMsgs:
                case SessionTypeDTO.InMt566:
                case SessionTypeDTO.InMt320:
                case SessionTypeDTO.InMt330:
                case SessionTypeDTO.InMt350:
                case SessionTypeDTO.InMt590:
                case SessionTypeDTO.InMt900:
                case SessionTypeDTO.InMt910:
                case SessionTypeDTO.InMt300:
                    sessionHandler = new CommonDownloadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, SellazaEbankingParams);
                    break;

                case SessionTypeDTO.XInitUpld:
                    // The init handler is the only one built without the e-banking parameters.
                    sessionHandler = new InitHandler(FtxIntraService, SpecificPlatform, FtxLogger, LogType);
                    break;
            }

            return sessionHandler;
        }

        /// <summary>
        /// Runs a single item from start to end. It validates the item, marks it running, runs the
        /// matching handler or builds a fatal result, optionally marks the session inactive, then
        /// updates the item's state and saves it. The item passed in becomes BatchLogItemDto, so
        /// the handler and the later saving both work on the same object.
        /// </summary>
        public override async Task ExecuteBatchLogItem(BatchLogItemDTO item)
        {
            // * Parameter verification        
            if (item == null)
            {
                // A null item is logged as fatal before the exception is thrown, so the failure
                // also appears in the job log.
                await FtxLogger.FatalTask(LogType, "ArgumentNullException in SellazaEBankingBaseJob.ExecuteBatchLogItem: BatchLogItemDTO is mandatory!");
                throw new ArgumentNullException("item", "BatchLogItemDTO is mandatory!");
            }

            // * Unique log Guid creation
            var logGuid = Guid.NewGuid().ToString();
            // The new GUID is added to every log line of this run and to the unsupported-type
            // result text, so all entries for one item can be matched together.
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered SellazaEBankingBaseJob.ExecuteBatchLogItem: BatchLogDTO.Id = \"{1}\" BatchLogItemDTO.Id = \"{2}\" BatchLogItemDTO.Type = \"{3}\"", logGuid, BatchLogDto.Id, item.Id, item.Type);

            // * Save session item to job data
            BatchLogItemDto = item;
            // The start time uses local time, not UTC.
            BatchLogItemDto.StartedAt = DateTime.Now;
            // Marks the item as running before the handler starts, so the state is already set
            // while the handler works.
            BatchLogItemDto.State = ItemExecStateDTO.Running;

            // * Default execution result (terminate)
            var exeResult = new ExeResult
            {
                Status = ExeStatus.IspTerminate,
                Result = {ResultCode = 99, ResultDescription = string.Empty}
            };

            // * Get SessionHandler
            var sessionHandler = GetSessionHandler(item.Type);
            // A null handler means the session type is not in GetSessionHandler's switch.
            if (sessionHandler != null)
            {
                // * Execute SessionHandler
                exeResult = await sessionHandler.ExecuteTask(logGuid, ContractDetailDto, BatchLogItemDto);

                // * call session inactive
                if (sessionHandler.SetSessionInactive && exeResult.Result.ResultCode == 1)
                {
                    // Runs only when the handler asks for it and the result code is exactly 1. Any
                    // other code leaves the session active.
                    await SetSessionInactive(item.Type);
                }
            }
            else
            {
                // An unsupported type is not thrown as an exception. It becomes an IspFatalError
                // result with result code 9, and that result is still passed to UpdateState and
                // saved like any other outcome.
                await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Message = \"Not supported SessionTypeDTO!\"", logGuid);
                exeResult = new ExeResult
                {
                    Status = ExeStatus.IspFatalError,
                    Result =
                        new Result
                        {
                            ResultCode = 9,
                            ResultDescription = string.Format("LogGuid = \"{0}\" Not supported SessionTypeDTO!",
                                logGuid)
                        }
                };
            }

            // * Update current BatchLogItem Database entry
            UpdateState(item, exeResult);

            // * Save session results to database
            await SaveTask(item, LogType);

            // * Return execution result
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit SellazaEBankingBaseJob.ExecuteBatchLogItem: BatchLogItemDTO.State = \"{1}\" BatchLogItemDTO.DetailInfo = \"{2}\"", logGuid, item.State, item.DetailInfo);
        }

        /// <summary>
        /// Builds a new parameter object in three stages. First it sets defaults, then picks
        /// bank-specific values by bank id, then applies config overrides only if the bank's
        /// OverwriteParameters flag is set. The proxy settings are read in every case, whether or
        /// not the override ran.
        /// </summary>
        protected async Task<SellazaEbankingParams> GetSellazaEbankingParams(string vendorApplication, string vendorVersion)
        {
            try
            {
                var ebankingParams = new SellazaEbankingParams();

                // Initiate default values
                ebankingParams.IsBankValid = true;
                // ServerType starts at 4. Only the multibank case (3) and the default case (-1)
                // change it before the config overrides run.
                ebankingParams.ServerType = 4;
                ebankingParams.EDocRequestMsgStatus = "new";


                var bankId = 0;
                // If the bank id text does not parse, bankId stays 0. That id hits the default
                // case and produces an invalid generic bank.
                int.TryParse(ContractDetailDto.BankId, out bankId);
                ebankingParams.BankId = bankId;
                // Multibank
                if (ebankingParams.BankId > 80000 && ebankingParams.BankId < 82000)
                {
                    // Every id strictly between 80000 and 82000 becomes 80001. For example, 81234
                    // is treated as 80001, while 80000 and 82000 themselves are left as they are.
                    // The config section lookups further down also use 80001, not the original id.
                    ebankingParams.BankId = 80001;
                }
                // Each known id sets the bank name, short name, host and login and client paths.
                // Soft-certificate paths are set only for some banks, so for the others those
                // paths stay at their default values.
                switch (ebankingParams.BankId)
                {
                    // Model bank
                    case 444:
                    // Two ids share one configuration.
                    case 12311:
                        ebankingParams.BankName = "Demo Model Bank";
                        ebankingParams.BankShortName = "MDLB";
                        ebankingParams.Fqdn = "ebanking.vendor.example";
                        ebankingParams.Url = "ebanking.vendor.example";
                        ebankingParams.AuthenticationPath = "/mdbLogin";
                        ebankingParams.ClientPath = "/mdbClientCustomer/ibf";
                        ebankingParams.SoftCertAktivationPath = "/mdbSoftCertActivation";
                        ebankingParams.SoftCertAuthenticationPath = "/mdbSoftCertLogin";
                        break;

                    case 761:
                        ebankingParams.BankName = "Regional Bank One";
                        ebankingParams.BankShortName = "RB1";
                        ebankingParams.Fqdn = "eb.rb1.example";
                        ebankingParams.Url = "eb.rb1.example";
                        ebankingParams.AuthenticationPath = "/rb1Login";
                        ebankingParams.ClientPath = "/rb1ClientCustomer/ibf";
                        break;

                    case 769:
                        ebankingParams.BankName = "Regional Bank Two";
                        // This case sets Fqdn but not Url. Url gets a value only if the config
                        // override runs, which copies Fqdn into it.
                        ebankingParams.BankShortName = "RB2"; 
                        ebankingParams.Fqdn = "ebanking.rb2.example";
                        ebankingParams.AuthenticationPath = "/rb2Login";
                        ebankingParams.ClientPath = "/rb2ClientCustomer/ibf";
                        break;

                    case 770:
                        ebankingParams.BankName = "Regional Bank Three";
                        ebankingParams.BankShortName = "RB3";
                        ebankingParams.Fqdn = "ebanking.rb3.example";
                        ebankingParams.Url = "ebanking.rb3.example";
                        ebankingParams.AuthenticationPath = "/rb3Login";
                        ebankingParams.ClientPath = "/rb3ClientCustomer/ibf";
                        ebankingParams.SoftCertAktivationPath = "/rb3SoftCertActivation";
                        ebankingParams.SoftCertAuthenticationPath = "/rb3SoftCertLogin";
                        break;

                    case 778:
                        ebankingParams.BankName = "Regional Bank Four";
                        ebankingParams.BankShortName = "RB4";
                        ebankingParams.Fqdn = "inba.rb4.example";
                        ebankingParams.Url = "inba.rb4.example";
                        ebankingParams.AuthenticationPath = "/rb4Login";
                        ebankingParams.ClientPath = "/rb4Customer/ibf";
                        ebankingParams.SoftCertAktivationPath = "/rb4SoftCertActivation";
                        ebankingParams.SoftCertAuthenticationPath = "/rb4SoftCertLogin";
                        break;

                    case 781:
                        ebankingParams.BankName = "Regional Bank Five";
                        ebankingParams.BankShortName = "RB5";
                        ebankingParams.Fqdn = "www.rb5.example";
                        ebankingParams.Url = "www.rb5.example";
                        ebankingParams.AuthenticationPath = "/login";
                        ebankingParams.ClientPath = "/rb5ClientCustomer/ibf";
                        ebankingParams.SoftCertAktivationPath = "/softCertActivation";
                        ebankingParams.SoftCertAuthenticationPath = "/softCertLogin";
                        break;

                    case 784:
                        ebankingParams.BankName = "Regional Bank Six";
                        ebankingParams.BankShortName = "RB6";
                        ebankingParams.Fqdn = "banking.rb6.example";
                        ebankingParams.Url = "banking.rb6.example";
                        ebankingParams.AuthenticationPath = "/login";
                        ebankingParams.ClientPath = "/rb6ClientCustomer/ibf";
                        ebankingParams.SoftCertAktivationPath = "/softCertActivation";
                        ebankingParams.SoftCertAuthenticationPath = "/softCertLogin";
                        break;

                    case 8334:
                        ebankingParams.BankName = "Insurance Bank";
                        ebankingParams.BankShortName = "INSB";
                        ebankingParams.Fqdn = "online.insurance-bank.example";
                        ebankingParams.Url = "online.insurance-bank.example";
                        ebankingParams.AuthenticationPath = "/ibfLogin";
                        ebankingParams.ClientPath = "/ibfClientCustomer/ibf";
                        break;

                    case 8440:
                        ebankingParams.BankName = "Retail Bank AG";
                        ebankingParams.BankShortName = "RTB";
                        ebankingParams.Fqdn = "onlinebanking.retail-bank.example";
                        ebankingParams.Url = "onlinebanking.retail-bank.example";
                        ebankingParams.AuthenticationPath = "/rtbLogin";
                        ebankingParams.ClientPath = "/rtbClientCustomer/ibf";
                        ebankingParams.SoftCertAktivationPath = "/rtbSoftCertActivation";
                        ebankingParams.SoftCertAuthenticationPath = "/rtbSoftCertLogin";
                        break;

                    case 8710:
                        ebankingParams.BankName = "Border Bank AG";
                        ebankingParams.BankShortName = "BDB";
                        ebankingParams.Fqdn = "ebanking.border-bank.example";
                        ebankingParams.Url = "ebanking.border-bank.example";
                        ebankingParams.AuthenticationPath = "/fr/authentification";
                        ebankingParams.ClientPath = "/fr/teletrans";
                        break;

                    // Multibank
                    case 80001:
                        ebankingParams.BankName = "Multibank Group";
                        ebankingParams.BankShortName = "MBG";
                        ebankingParams.Fqdn = "ebanking.multibank-group.example";
                        ebankingParams.Url = "ebanking.multibank-group.example/";
                        ebankingParams.SoftCertAktivationPath = "/softCertActivation";
                        ebankingParams.SoftCertAuthenticationPath =
                            "/softCertLogin";
                        // The multibank host is the one entry whose Url has a trailing slash, and
                        // it uses ServerType 3 instead of the default 4.
                        ebankingParams.ServerType = 3;
                        break;

                    // Generic 
                    default:
                        // Unknown ids, including 0 from a failed parse, put the id into the name
                        // and the Url, are marked invalid, and get ServerType -1. Fqdn is not set
                        // in this case.
                        ebankingParams.BankName = string.Format("hmi.e.banking Institut {0}", ebankingParams.BankId);
                        ebankingParams.BankShortName = "MBG";
                        ebankingParams.Url = string.Format("www.{0}.ebanking-institute.example", ebankingParams.BankId);
                        ebankingParams.IsBankValid = false;
                        ebankingParams.ServerType = -1;
                        break;
                }

                // Overwrite session parameter
                if (SpecificPlatform.ConfigManager.GetProfileValue(ebankingParams.BankId.ToString(), "OverwriteParameters", "N", ".\\isclnt.config.txt").ToUpper() == "Y")
                {
                    // Runs only if the bank's section in the profile file has OverwriteParameters
                    // equal to "Y", compared case-insensitively. Each lookup uses the bank id as
                    // the section name and falls back to the value already set.
                    ebankingParams.BankShortName = SpecificPlatform.ConfigManager.GetProfileValue(ebankingParams.BankId.ToString(), "ShortName", ebankingParams.BankShortName, ".\\isclnt.config.txt");
                    ebankingParams.Fqdn = SpecificPlatform.ConfigManager.GetProfileValue(ebankingParams.BankId.ToString(), "Fqdn", ebankingParams.Fqdn, ".\\isclnt.config.txt");
                    // Url is always replaced by Fqdn here, so a hard-coded Url that differs from
                    // Fqdn, such as the multibank one with its trailing slash, is lost unless the
                    // block below adds the slash back.
                    ebankingParams.Url = ebankingParams.Fqdn;
                    if (ebankingParams.BankId == 80001)
                    {
                        // In case of the multibank url must end with '/' and Fqdn must not
                        if (ebankingParams.Url.Substring(ebankingParams.Url.Length - 1, 1) != "/")
                        {
                            // For the multibank, a Url of "host" becomes "host/".
                            ebankingParams.Url += "/";
                        }
                        // Url begins with Fqdn, so the character at position Fqdn.Length - 1 is
                        // Fqdn's last character. For example, with Fqdn "host/", Url is "host/",
                        // index 4 is "/", and Fqdn becomes "host". With Fqdn "host", index 3 is
                        // "t" and nothing changes.
                        if (ebankingParams.Url.Substring(ebankingParams.Fqdn.Length - 1, 1) == "/")
                        {
                            ebankingParams.Fqdn = ebankingParams.Fqdn.Substring(0, ebankingParams.Fqdn.Length - 1);
                        }

                    }
                    ebankingParams.AuthenticationPath = SpecificPlatform.ConfigManager.GetProfileValue(ebankingParams.BankId.ToString(), "AuthenticationPath", ebankingParams.AuthenticationPath, ".\\isclnt.config.txt");
                    ebankingParams.ClientPath = SpecificPlatform.ConfigManager.GetProfileValue(ebankingParams.BankId.ToString(), "ClientPath", ebankingParams.ClientPath, ".\\isclnt.config.txt");
                    // The config key for the activation path is "SoftCertAktivierungsPath", which
                    // differs from the property name.
                    ebankingParams.SoftCertAktivationPath = SpecificPlatform.ConfigManager.GetProfileValue(ebankingParams.BankId.ToString(), "SoftCertAktivierungsPath", ebankingParams.SoftCertAktivationPath, ".\\isclnt.config.txt");
                    ebankingParams.SoftCertAuthenticationPath = SpecificPlatform.ConfigManager.GetProfileValue(ebankingParams.BankId.ToString(), "SoftCertAuthenticationPath", ebankingParams.SoftCertAuthenticationPath, ".\\isclnt.config.txt");
                    var value = 0;
                    // If the configured text does not parse, ServerType becomes 0, not the earlier
                    // value. For example, "abc" gives 0.
                    int.TryParse(SpecificPlatform.ConfigManager.GetProfileValue(ebankingParams.BankId.ToString(), "ServerType", ebankingParams.ServerType.ToString(), ".\\isclnt.config.txt"), out value);
                    ebankingParams.ServerType = value;

                    if (ebankingParams.ServerType == 4)
                    {
                        // UserAgent is set only in this override branch and only for ServerType 4.
                        // In every other case this method leaves it unset.
                        ebankingParams.UserAgent = string.Concat(vendorApplication, "/", vendorVersion);
                    }

                    // If this key is missing, the status falls back to the literal "new", not to
                    // the current value.
                    ebankingParams.EDocRequestMsgStatus = SpecificPlatform.ConfigManager.GetProfileValue(ebankingParams.BankId.ToString(), "eDocRequestMsgStatus", "new", ".\\isclnt.config.txt");
                    var edocRequestStartDate =
                        SpecificPlatform.ConfigManager.GetProfileValue(ebankingParams.BankId.ToString(),
                            "eDocRequestStartDate", "-", ".\\isclnt.config.txt");
                    // "-" marks a missing key, and the start date is then left unset.
                    if (edocRequestStartDate != "-")
                    {
                        ebankingParams.EDocRequestStartDate = edocRequestStartDate;
                    }
                    var edocRequestEndDate =
                        SpecificPlatform.ConfigManager.GetProfileValue(ebankingParams.BankId.ToString(),
                            "eDocRequestEndDate", "-", ".\\isclnt.config.txt");
                    // Same "-" check as for the start date: a missing key leaves the end date
                    // unset.
                    if (edocRequestEndDate != "-")
                    {
                        ebankingParams.EDocRequestEndDate = edocRequestEndDate;
                    }

                    // download type
                    switch (SpecificPlatform.ConfigManager.GetProfileValue(ebankingParams.BankId.ToString(), "mt940DownloadType", "0", ".\\isclnt.config.txt"))
                    {
                        // Only the strings "1" and "2" are recognized. Any other value, or a
                        // missing key (default "0"), gives download type 0. This property is set
                        // only when the override block runs.
                        case "2":
                            ebankingParams.Mt940DownloadType = 2;
                            break;
                        case "1":
                            ebankingParams.Mt940DownloadType = 1;
                            break;
                        default:
                            ebankingParams.Mt940DownloadType = 0;
                            break;
                    }
                }

                // additional proxy configuration
                ebankingParams.HttpProxy = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy",
                    "Proxy", string.Empty,
                    ".\\isclnt.config.txt");
                // Proxy settings come from the shared "WinHttpProxy" section for every bank,
                // whether or not the override ran. Missing keys give empty strings.
                ebankingParams.HttpProxyUser = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy",
                    "WinHttpSetCredentialsU", string.Empty,
                    ".\\isclnt.config.txt");
                ebankingParams.HttpProxyPassword = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy",
                    "WinHttpSetCredentialsP", string.Empty,
                    ".\\isclnt.config.txt");

                return ebankingParams;
            }
            catch (Exception ex)
            {
                // The exception is logged as fatal and then rethrown with its original stack
                // trace, so the caller, SetData, sees where the failure started.
                var capturedException = ExceptionDispatchInfo.Capture(ex); //REMARK: https://msdn.microsoft.com/en-us/library/dn451834.aspx
                if (capturedException?.SourceException != null)
                {
                    await FtxLogger.FatalExceptionTask(LogType, capturedException.SourceException, "Exception in SellazaEBankingBaseJob.GetSellazaEbankingParams");
                    capturedException.Throw();  //REMARK: https://msdn.microsoft.com/en-us/library/dn451834.aspx
                }

                return null;
            }
        }

        /// <summary>
        /// The bank id is taken from ContractDetailDto, not from the bankId argument. It uses the
        /// same multibank collapse as GetSellazaEbankingParams.
        /// </summary>
        protected async Task SaveSellazaEBankingSessions(string logGuid, string bankId)
        {
            // If the contract's bank id does not parse, bank stays 0. That is not 80001, so the
            // longer list is used.
            int bank;
            int.TryParse(ContractDetailDto.BankId, out bank);

            // Multibank
            if (bank > 80000 && bank < 82000)
            {
                bank = 80001;
            }
            List<int> supportedSessions;

            // Multibank contracts get the first seven codes only. Every other bank id gets those
            // same seven codes plus fourteen more, twenty-one in all.
            if (bank == 80001)
            {
                supportedSessions = new List<int> {
                    100,  //EK-101
                    114,  //  SU-114
                    200,  //  EK-230
                    201,  //  EK-200
                    204,  //  EK-720
                    248,  //  EK--24
                    221}; //  EK-Einzahlung
            }
            else
            {
                supportedSessions = new List<int> {
                    100,  //EK-101
                    114,  //  SU-114
                    200,  //  EK-230
                    201,  //  EK-200
                    204,  //  EK-720
                    248,  //  EK--24
                    221,  //  EK-Einzahlung
                    228,  //  EK--23+
                    229,  //  EK--4+
                    230,  //  EK--5+
                    231,  //  EK--6+
                    245,  //  EK-9/II
                    246,  //  EK-901
                    249,  //  EK-Texte
                    250,  //  EK-840
                    252,  //  EK-540
                    253,  //  EK-530
                    254,  //  EK-597
                    255,  //  EK-Clientsettings
                    256,  //  EK-Vorlagen
                    257}; //  EK-Stammdata
            }
            // The chosen list is passed with the run's log GUID and the job's log type.
            await SaveSessions(supportedSessions, logGuid, LogType);
        }
    }
}
