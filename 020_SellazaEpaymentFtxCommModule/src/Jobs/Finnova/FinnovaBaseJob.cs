/*
 * Runs one batch log item against a per-bank Finnova connection and holds the bank parameters
 * shared by all session handlers. SetData first delegates to the base job, then builds a
 * FinnovaParams object from the contract's bank id, a hard-coded table and an optional per-bank
 * override file, and keeps it in a field. ExecuteBatchLogItem marks the item running, picks a
 * handler by session type, runs it, may mark the session inactive, then updates and saves the
 * item. SetData must therefore finish before ExecuteBatchLogItem, or every handler is built with a
 * null parameter object. SaveFinnovaSessions hands a fixed list of session ids to the base class's
 * SaveSessions.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.SessionTypes;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.DataContracts;
using System.Collections.Generic;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova
{
    /// <summary>
    /// Derived jobs inherit both the parameter loading and the dispatch. The state shared between
    /// methods is the FinnovaParams field plus base members such as ContractDetailDto, FtxLogger,
    /// LogType, SpecificPlatform and BatchLogItemDto, which the methods here read and write.
    /// </summary>
    public abstract class FinnovaBaseJob : JobBase
    {
        /// <summary>
        /// Null until SetData completes; GetSessionHandler passes it into every handler it
        /// constructs, so it must be loaded before any item is executed.
        /// </summary>
        protected FinnovaParams FinnovaParams;

        /// <summary>
        /// Only forwards the platform helper to the base; SpecificPlatform, used later for the
        /// config manager and handler construction, comes from there.
        /// </summary>
        protected FinnovaBaseJob(IHelperManager specificPlatform) : base(specificPlatform)
        {
        }

        /// <summary>
        /// Order matters: base.SetData is given the contract detail, logger and log type first, and
        /// GetFinnovaParams then reads ContractDetailDto.BankId, SpecificPlatform and FtxLogger, so
        /// swapping the two awaits would run the parameter lookup before those inputs are handed
        /// over.
        /// </summary>
        public override async Task SetData(IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, BatchLogDTO batchLog, BatchLogItemDTO batchLogItem,
            ContractDetailDTO contractDetailDto, string languageCode, LogType logType)
        {
            // mandatory process near to beginning
            await base.SetData(ftxIntraService, ftxLogger, batchLog, batchLogItem, contractDetailDto, languageCode, logType);

            // Load Finnova parameters.
            FinnovaParams = await GetFinnovaParams(GetSwCode(), GetSwVersion());            
        }

        /// <summary>
        /// Outcomes: a null item is logged as fatal and throws, with nothing saved; a type with no
        /// handler finishes as IspFatalError and is still saved; an exception from the handler is
        /// not caught here, so UpdateState and SaveTask are skipped for that item.
        /// </summary>
        public override async Task ExecuteBatchLogItem(BatchLogItemDTO item)
        {
            // Logging before throwing puts the failure in the job log even if the caller handles
            // the ArgumentNullException quietly.
            if (item == null)
            {
                await FtxLogger.FatalTask(LogType, 
                    "ArgumentNullException in FinnovaBaseJob.ExecuteBatchLogItem: BatchLogItemDTO is mandatory!");

                throw new ArgumentNullException("item", "BatchLogItemDTO is mandatory!");
            }

            // A fresh GUID per call tags the entry and exit debug lines, the unsupported-type
            // fatal log and the error description, and is passed to the handler so its own log
            // lines can be matched to this run.
            string logGuid = Guid.NewGuid().ToString();

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered FinnovaBaseJob.ExecuteBatchLogItem: BatchLogDTO.Id = \"{1}\" BatchLogItemDTO.Id = \"{2}\" BatchLogItemDTO.Type = \"{3}\"",
                logGuid, BatchLogDto.Id, item.Id, item.Type);

            // After this assignment item and BatchLogItemDto are the same object, so StartedAt and
            // State set next are also seen through item when it reaches UpdateState and SaveTask.
            BatchLogItemDto = item;
            // Uses local time via DateTime.Now, not UTC.
            BatchLogItemDto.StartedAt = DateTime.Now;
            BatchLogItemDto.State = ItemExecStateDTO.Running; // simulate database select + update

            // The nested Result = { ... } initializer sets properties on the Result object
            // ExeResult already holds rather than creating one, so it relies on ExeResult
            // constructing Result itself; otherwise this line throws NullReferenceException. The
            // same applies to the initializer in the else branch.
            var exeResult = new ExeResult
            {
                Status = ExeStatus.IspTerminate,
                Result =
                {
                    ResultCode = FtxResultCode.FatalError,
                    ResultDescription = string.Empty
                }
            };

            // Null comes back for InP002, InEuroEsr and any value not listed in
            // GetSessionHandler's switch.
            var session = GetSessionHandler(item.Type);
            if (session != null)
            {
                // The handler gets the run GUID, the contract detail and the item already marked
                // Running; its ExeResult replaces the initial one.
                exeResult = await session.ExecuteTask(logGuid, ContractDetailDto, BatchLogItemDto);

                // Both conditions are required: the handler must ask for it through
                // SetSessionInactive and the result code must be Success, so a failed run leaves
                // the session active. The base method is keyed by the session type, not by the
                // item.
                if (session.SetSessionInactive && exeResult.Result.ResultCode == FtxResultCode.Success)
                {
                    // after SUCCESS set session as inactive
                    await SetSessionInactive(item.Type);
                }
            }
            else
            {
                // An unsupported type is reported instead of thrown, so the item still flows
                // through UpdateState and SaveTask below with a fatal status.
                await FtxLogger.FatalTask(LogType,
                    "LogGuid = \"{0}\" Message = \"Not supported SessionTypeDTO!\"", logGuid);

                // The description repeats the GUID so the saved item's error can be matched to the
                // fatal log line just written.
                exeResult = new ExeResult
                {
                    Status = ExeStatus.IspFatalError,
                    Result =
                    {
                        ResultCode = FtxResultCode.FatalError,
                        ResultDescription = string.Format("LogGuid = \"{0}\" Not supported SessionTypeDTO!", logGuid)
                    }
                };
            }

            // Must run before SaveTask so the persisted item carries the outcome from exeResult
            // instead of the Running state set at the start.
            UpdateState(item, exeResult);

            // Reached on both branches; only an exception thrown earlier in this method prevents
            // the item from being persisted.
            await SaveTask(item, LogType);

            // Logged after saving, so State and DetailInfo here show what UpdateState wrote and
            // what was persisted.
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" " + 
                "Exit SellazaEBankingBaseJob.ExecuteBatchLogItem: BatchLogItemDTO.State = \"{1}\" BatchLogItemDTO.DetailInfo = \"{2}\"",
                logGuid, item.State, item.DetailInfo);
        }

        /// <summary>
        /// Builds a new handler on every call with no caching; each receives the current
        /// FinnovaParams. Upload handlers take FtxIntraService before SpecificPlatform, download
        /// handlers take SpecificPlatform first, so keep that argument order when adding a case.
        /// </summary>
        private ISessionHandler GetSessionHandler(SessionTypeDTO type)
        {
            ISessionHandler handler = null;

            switch (type)
            {
                // The three outbound types map to the upload handlers, which all take the intra
                // service as first argument.
                case SessionTypeDTO.OutDta:
                    handler = new DtaUploadHandler(FtxIntraService, SpecificPlatform, FtxLogger, LogType, FinnovaParams);
                    break;
                case SessionTypeDTO.OutP001:
                    handler = new PainUploadHandler(FtxIntraService, SpecificPlatform, FtxLogger, LogType, FinnovaParams);
                    break;
                case SessionTypeDTO.OutLsv:
                    handler = new LSVUploadHandler(FtxIntraService, SpecificPlatform, FtxLogger, LogType, FinnovaParams);
                    break;
                // Inbound types map to download handlers, which take the platform helper as first
                // argument.
                case SessionTypeDTO.InMt940:
                    handler = new Mt940DownloadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, FinnovaParams);
                    break;
                case SessionTypeDTO.InEsr:
                    handler = new EsrDownloadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, FinnovaParams);
                    break;
                case SessionTypeDTO.InMt571:
                    handler = new Mt571DownloadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, FinnovaParams);
                    break;
                case SessionTypeDTO.InEDoc:
                    handler = new EDocDownloadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, FinnovaParams);
                    break;
                // Both CAMT types share CAMTDownloader; only the final string argument
                // distinguishes the two cases.
                case SessionTypeDTO.InC053:
                    handler = new CAMTDownloader(SpecificPlatform, FtxIntraService, FtxLogger, LogType, FinnovaParams, "CAMT053GET");
                    break;
                case SessionTypeDTO.InC054:
                    handler = new CAMTDownloader(SpecificPlatform, FtxIntraService, FtxLogger, LogType, FinnovaParams, "CAMT054FILE");
                    break;
                // Listed but leave handler null, so ExecuteBatchLogItem treats them exactly like
                // unlisted values and reports them as not supported.
                case SessionTypeDTO.InP002:
                case SessionTypeDTO.InEuroEsr:
                    break;
            }

            return handler;
        }

        /// <summary>
        /// Fixed value that SetData passes to GetFinnovaParams as vendorApplication.
        /// </summary>
        internal override string GetSwCode()
        {
            return "SNOW 0.0.1Beta";
        }

        /// <summary>
        /// Fixed value that SetData passes to GetFinnovaParams as vendorVersion.
        /// </summary>
        internal override string GetSwVersion()
        {
            return "3.0.0.0";
        }

        /// <summary>
        /// Steps: start with IsHttps true, parse the contract's bank id, fill name, short name and
        /// host from the switch, optionally overwrite from the per-bank config section, then force
        /// isNewChallenge false. Any exception is logged as fatal and rethrown, so SetData fails
        /// rather than storing a partial object.
        /// </summary>
        protected async Task<FinnovaParams> GetFinnovaParams(string vendorApplication, string vendorVersion)
        {
            try
            {
                // IsHttps starts true; only case 445 or an HTTPS override in the config file turns
                // it off.
                var fp = new FinnovaParams
                {
                    IsHttps = true
                };

                // int.TryParse sets bankId to 0 when BankId is null, empty or not a number, and
                // that 0 falls to the default case. Example: "763" parses to 763 and hits its
                // case; "x12" gives 0 and yields BankName "Finnova Institut 0".
                int bankId = 0;
                int.TryParse(ContractDetailDto.BankId, out bankId);
                fp.BankId = bankId;

                // Each case sets BankName, BankShortName and Url. Url values are host names with
                // no scheme; HTTPS is carried separately in IsHttps. Cases that do not mention
                // IsInUseXsaLogin or IsBcValid leave them at the FinnovaParams defaults.
                switch (fp.BankId)
                {
                    // The only case that turns HTTPS off and enables the XSA login flag.
                    case 445:
                        fp.BankName = "Finnova Test V2";
                        fp.BankShortName = "finnova";
                        fp.Url = "ebanking-int.finnova.ch";
                        fp.IsHttps = false;
                        fp.IsInUseXsaLogin = true;
                        break;
                    case 763:
                        fp.BankName = "Appenzeller Kantonalbank";
                        fp.BankShortName = "AIKB";
                        fp.Url = "inba.appkb.ch";
                        break;
                    case 765:
                        fp.BankName = "Banque Cantonale du Valais";
                        fp.BankShortName = "BCVS";
                        fp.Url = "e-banking.bcvs.ch";
                        break;
                    case 766:
                        fp.BankName = "Banque Cantonale Neuchâteloise";
                        fp.BankShortName = "BCN";
                        fp.Url = "netbanking.bcn.ch";
                        break;
                    case 768:
                        fp.BankName = "Banque Cantonale de Fribourg";
                        fp.BankShortName = "FRKB";
                        fp.Url = "inba.bcf.ch";
                        break;
                    case 773:
                        fp.BankName = "Glarner Kantonalbank";
                        fp.BankShortName = "GLKB";
                        fp.Url = "inba-html.glkb.ch";
                        break;
                    case 774:
                        fp.BankName = "Graubündner Kantonalbank";
                        fp.BankShortName = "GRKB";
                        fp.Url = "e-banking.gkb.ch";
                        break;
                    case 777:
                        fp.BankName = "Schwyzer Kantonalbank";
                        fp.BankShortName = "SZKB";
                        fp.Url = "wwwsec.szkb.ch";
                        break;
                    case 779:
                        fp.BankName = "Nidwaldner Kantonalbank";
                        fp.BankShortName = "NWKB";
                        fp.Url = "inba.nkb.ch";
                        break;
                    case 780:
                        fp.BankName = "Obwaldner Kantonalbank";
                        fp.BankShortName = "OWKB";
                        fp.Url = "internetbank.owkb.ch";
                        break;
                    case 782:
                        fp.BankName = "Schaffhauser Kantonalbank";
                        fp.BankShortName = "SHKB";
                        fp.Url = "wwwsec.shkb.ch";
                        break;
                    case 785:
                        fp.BankName = "Urner Kantonalbank";
                        fp.BankShortName = "URKB";
                        fp.Url = "wwwsec.urkb.ch";
                        break;
                    case 788:
                        fp.BankName = "Banque Cantonale de Geneve";
                        fp.BankShortName = "GEKB";
                        fp.Url = "netbanking.bcge.ch";
                        break;
                    case 787:
                        fp.BankName = "Zuger Kantonalbank";
                        fp.BankShortName = "ZGKB";
                        fp.Url = "wwwsec.ebanking.zugerkb.ch";
                        break;
                    case 6180:
                        fp.BankName = "Crédit Mutuel de la Vallée SA";
                        fp.BankShortName = "CMV";
                        fp.Url = "wwwsec.cmvsa.ch";
                        break;
                    case 6182:
                        fp.BankName = "Caisse d'Epargne du District de Cossonay";
                        fp.BankShortName = "CCO";
                        fp.Url = "wwwsec.cedc.ch";
                        break;
                    case 6186:
                        fp.BankName = "Sparkasse Sense";
                        fp.BankShortName = "SSB";
                        fp.Url = "wwwsec.sks.clientis.ch";
                        break;
                    case 6240:
                        fp.BankName = "Caisse d'Epargne CEC SA";
                        fp.BankShortName = "CEC";
                        fp.Url = "wwwsec.cec.clientis.ch";
                        break;
                    case 6250:
                        fp.BankName = "Banque Romande Valiant SA";
                        fp.BankShortName = "BRV";
                        fp.Url = "wwwsec.brv.valiant.ch";
                        break;
                    case 6300:
                        fp.BankName = "Valient Bank AG";
                        fp.BankShortName = "VAB";
                        fp.Url = "wwwsec.valiant.ch";
                        break;
                    case 6313:
                        fp.BankName = "Bernerland Bank AG";
                        fp.BankShortName = "BLB";
                        fp.Url = "wwwsec.bernerlandbank.ch";
                        break;
                    case 6342:
                        fp.BankName = "SB Saanen Bank";
                        fp.BankShortName = "SBS";
                        fp.Url = "wwwsec.saanenbank.ch";
                        break;
                    case 6363:
                        fp.BankName = "Spar + Leihkasse Münsingen AG";
                        fp.BankShortName = "SLM";
                        fp.Url = "wwwsec.bankslm.ch";
                        break;
                    case 6374:
                        fp.BankName = "Spar- und Leihkasse Riggisberg";
                        fp.BankShortName = "SLR";
                        fp.Url = "wwwsec.slr.ch";
                        break;
                    case 6380:
                        fp.BankName = "Spar + Leihkasse Steffisburg";
                        fp.BankShortName = "STE";
                        fp.Url = "wwwsec.ste.valiant.ch";
                        break;
                    case 6382:
                        fp.BankName = "Burgerliche Ersparniskasse Bern Genossenschaft";
                        fp.BankShortName = "BEB";
                        fp.Url = "wwwsec.burgerliche-ek-bern.ch";
                        break;
                    case 6387:
                        fp.BankName = "Ersparniskasse Affoltern i.E.";
                        fp.BankShortName = "EKA";
                        fp.Url = "wwwsec.ekaffoltern.ch";
                        break;
                    case 6428:
                        fp.BankName = "Clientis Sparkasse Oftringen";
                        fp.BankShortName = "SKO";
                        fp.Url = "wwwsec.sko.clientis.ch";
                        break;
                    case 6434:
                        fp.BankName = "Clientis Bank im Thal";
                        fp.BankShortName = "BIT";
                        fp.Url = "wwwsec.bankimthal.clientis.ch";
                        break;
                    case 6450:
                        fp.BankName = "Bank Oberaargau AG";
                        fp.BankShortName = "CBH";
                        fp.Url = "wwwsec.bankoberaargau.clientis.ch";
                        break;
                    case 6575:
                        fp.BankName = "Clientis Bank Küttigen-Erlinsbach";
                        fp.BankShortName = "CKE";
                        fp.Url = "wwwsec.cke.clientis.ch";
                        break;
                    case 6588:
                        fp.BankName = "Clientis Bank Leerau";
                        fp.BankShortName = "BLK";
                        fp.Url = "wwwsec.bankleerau.ch";
                        break;
                    case 6633:
                        fp.BankName = "Sparkasse Schwyz";
                        fp.BankShortName = "SKS";
                        fp.Url = "wwwsec.sparkasse.ch";
                        break;
                    case 6666:
                        fp.BankName = "Sparkasse Engelberg AG";
                        fp.BankShortName = "SKE";
                        fp.Url = "wwwsec.skenet.ch";
                        break;
                    case 6670:
                        fp.BankName = "Clientis EB Entlebucher Bank AG";
                        fp.BankShortName = "EBS";
                        fp.Url = "wwwsec.eb.clientis.ch";
                        break;
                    case 6690:
                        fp.BankName = "Clientis Triba Partner Bank AG";
                        fp.BankShortName = "TPB";
                        fp.Url = "wwwsec.triba.ch";
                        break;
                    case 6807:
                        fp.BankName = "GRB Glarner Regionalbank";
                        fp.BankShortName = "GRB";
                        fp.Url = "wwwsec.glarner-regionalbank.ch";
                        break;
                    case 6814:
                        fp.BankName = "Sparcassa 1816 Genossenschaft";
                        fp.BankShortName = "SPC";
                        fp.Url = "wwwsec.spc.clientis.ch";
                        break;
                    case 6824:
                        fp.BankName = "Bank Zimmerberg AG";
                        fp.BankShortName = "SKH";
                        fp.Url = "wwwsec.bankzimmerberg.ch";
                        break;
                    case 6828:
                        fp.BankName = "Regiobank Männedorf AG";
                        fp.BankShortName = "RBM";
                        fp.Url = "wwwsec.rbm.ch";
                        break;
                    case 6830:
                        fp.BankName = "Lienhardt & Partner Privatbank Zürich AG";
                        fp.BankShortName = "LPZ";
                        fp.Url = "wwwsec.lienhardt.ch";
                        break;
                    case 6835:
                        fp.BankName = "Ersparniskasse Schaffhausen";
                        fp.BankShortName = "EKS";
                        fp.Url = "wwwsec.ersparniskasse.ch";
                        break;
                    case 6850:
                        fp.BankName = "Clientis Zürcher Regionalbank Genossenschaft";
                        fp.BankShortName = "ZRB";
                        fp.Url = "wwwsec.zrb.clientis.ch";
                        break;
                    case 6858:
                        fp.BankName = "Clientis BS Bank Schaffhausen";
                        fp.BankShortName = "BSB";
                        fp.Url = "wwwsec.bsb.clientis.ch";
                        break;
                    case 6866:
                        fp.BankName = "Clientis Spar- und Leihkasse Thayngen";
                        fp.BankShortName = "THA";
                        fp.Url = "wwwsec.thayngen.clientis.ch";
                        break;
                    case 6873:
                        fp.BankName = "Sparkasse Wiesendangen";
                        fp.BankShortName = "SKW";
                        fp.Url = "wwwsec.sparkasse-wiesendangen.ch";
                        break;
                    case 6875:
                        fp.BankName = "Leihkasse Stammheim";
                        fp.BankShortName = "LKS";
                        fp.Url = "wwwsec.leihkasse-stammheim.ch";
                        break;
                    case 6877:
                        fp.BankName = "ZLB Zürcher Landbank";
                        fp.BankShortName = "ZLB";
                        fp.Url = "wwwsec.zuercherlandbank.ch";
                        break;
                    case 6888:
                        fp.BankName = "Bank BSU Genossenschaft";
                        fp.BankShortName = "BSU";
                        fp.Url = "wwwsec.bankbsu.ch";
                        break;
                    // Two ids share one entry and produce identical parameters apart from BankId.
                    case 6900:
                    case 6910:
                        fp.BankName = "acrevis Bank AG";
                        fp.BankShortName = "ACR";
                        fp.Url = "wwwsec.acrevis.ch";
                        break;
                    case 6920:
                        fp.BankName = "Alpha RHEINTAL Bank AG";
                        fp.BankShortName = "ARB";
                        fp.Url = "wwwsec.alpharheintalbank.ch";
                        break;
                    case 6935:
                        fp.BankName = "Clientis Bank Oberuzwil AG";
                        fp.BankShortName = "CBO";
                        fp.Url = "wwwsec.oberuzwil.clientis.ch";
                        break;
                    case 6955:
                        fp.BankName = "Clientis Bank Toggenburg AG";
                        fp.BankShortName = "CBT";
                        fp.Url = "wwwsec.cbt.clientis.ch";
                        break;
                    case 6964:
                        fp.BankName = "Bank in Zuzwil";
                        fp.BankShortName = "SELRIRO";
                        fp.Url = "wwwsec.bankbiz.ch";
                        break;
                    case 6977:
                        fp.BankName = "Clientis Bank Thur Genossenschaft";
                        fp.BankShortName = "BAT";
                        fp.Url = "wwwsec.bankthur.clientis.ch";
                        break;
                    case 6980:
                        fp.BankName = "Biene Bank im Rheintal Genossenschaft";
                        fp.BankShortName = "BBR";
                        fp.Url = "wwwsec.bienebank.clientis.ch";
                        break;
                    case 8255:
                        fp.BankName = "Volksbank Bodensee AG";
                        fp.BankShortName = "VVB";
                        fp.Url = "wwwsec.volksbank.ch";
                        break;
                    case 8327:
                        fp.BankName = "Caisse d'Epargne d'Aubonne";
                        fp.BankShortName = "CEA";
                        fp.Url = "wwwsec.ceanet.ch";
                        break;
                    case 8389:
                        fp.BankName = "Bezirks-Sparkasse Dielsdorf";
                        fp.BankShortName = "BSD";
                        fp.Url = "wwwsec.sparkasse-dielsdorf.ch";
                        break;
                    case 8390:
                        fp.BankName = "Alternative Bank ABS";
                        fp.BankShortName = "ABS";
                        fp.Url = "wwwsec.abs.ch";
                        break;
                    case 8391:
                        fp.BankName = "WIR Bank Genossenschaft";
                        fp.BankShortName = "WIR";
                        fp.Url = fp.Url = "wwwsec.wir.ch";
                        break;
                    case 8393:
                        fp.BankName = "Ersparniskasse des Amtsbezirks Interlaken";
                        fp.BankShortName = "EKI";
                        fp.Url = "wwwsec.eki.ch";
                        break;
                    case 8394:
                        fp.BankName = "BANK EEK";
                        fp.BankShortName = "EEK";
                        fp.Url = "wwwsec.eek.ch";
                        break;
                    case 8395:
                        fp.BankName = "SLK Bucheggberg";
                        fp.BankShortName = "BUC";
                        fp.Url = "wwwsec.slbucheggberg.ch";
                        break;
                    case 8398:
                        fp.BankName = "VZ Depotbank AG";
                        fp.BankShortName = "VZD";
                        fp.Url = "wwwsec.vzdepotbank.ch";
                        break;
                    case 8401:
                        fp.BankName = "Migros Bank AG";
                        fp.BankShortName = "MB";
                        fp.Url = "banking.migrosbank.ch";
                        break;
                    case 8518:
                        fp.BankName = "Bank aek Genossenschaft";
                        fp.BankShortName = "AKS";
                        fp.Url = "wwwsec.bankgantrisch.ch";
                        break;
                    case 8519:
                        fp.BankName = "Ersparniskasse Rüeggisberg";
                        fp.BankShortName = "EKR";
                        fp.Url = "wwwsec.ekr.ch";
                        break;
                    case 8521:
                        fp.BankName = "Bank Brienz Oberhasli";
                        fp.BankShortName = "BBO";
                        fp.Url = "wwwsec.bbobank.ch";
                        break;
                    case 8704:
                        fp.BankName = "AEK Thun";
                        fp.BankShortName = "AEK";
                        fp.Url = "wwwsec.aekbank.ch";
                        break;
                    case 8733:
                        fp.BankName = "Bank Thalwil";
                        fp.BankShortName = "BKT";
                        fp.Url = "wwwsec.bankthalwil.ch";
                        break;
                    case 8784:
                        fp.BankName = "SLK Frutigen";
                        fp.BankShortName = "SLF";
                        fp.Url = "wwwsec.slfrutigen.ch";
                        break;
                    case 8785:
                        fp.BankName = "Regiobank Solothurn";
                        fp.BankShortName = "RSO";
                        fp.Url = "wwwsec.regiobank.ch";
                        break;
                    case 8821:
                        fp.BankName = "Vorarlberger Landes- und Hypothekenbank";
                        fp.BankShortName = "VLH";
                        fp.Url = "wwwsec.hypobank.ch";
                        break;
                    // Name and host are derived from the id, so an unlisted id such as 1234 gets
                    // BankName "Finnova Institut 1234" and a host with 1234 as its first label.
                    // IsBcValid is set false only in this branch.
                    default: // for testing only (!) with "isclnt.config.txt"
                        fp.BankName = string.Format("Finnova Institut {0}", fp.BankId);
                        fp.BankShortName = "FINNOVA";
                        fp.Url = string.Format("www.{0}.onba.finnova.ch", fp.BankId);
                        fp.IsBcValid = false;
                        break;
                }

                // The override applies only when the bank's section (named after the numeric id)
                // has OverwriteParameters set to Y; ToUpper makes "y" count as well. Each key
                // below defaults to the value already in fp, so a missing key keeps the switch
                // result. BankName, IsInUseXsaLogin and IsBcValid cannot be overridden here.
                if (SpecificPlatform.ConfigManager.GetProfileValue(fp.BankId.ToString(), "OverwriteParameters",
                                                                   "N", ".\\isclnt.config.txt").ToUpper() == "Y")
                {
                    fp.BankShortName = SpecificPlatform.ConfigManager.GetProfileValue(fp.BankId.ToString(), "ShortName", fp.BankShortName, ".\\isclnt.config.txt");
                    fp.Url = SpecificPlatform.ConfigManager.GetProfileValue(fp.BankId.ToString(), "URL", fp.Url, ".\\isclnt.config.txt");
                    // The default is derived from the current IsHttps, so an absent key keeps it.
                    // A present value is compared to "Y" without ToUpper, so "y" turns HTTPS off.
                    // Example: case 763 with no HTTPS key reads "Y" and stays true.
                    string HTTPS = SpecificPlatform.ConfigManager.GetProfileValue(fp.BankId.ToString(), "HTTPS", fp.IsHttps ? "Y" : "N", ".\\isclnt.config.txt");
                    fp.IsHttps = (HTTPS == "Y");
                    // StartDate is assigned only in this branch and is stored as the raw string,
                    // with no parsing or validation; an absent key gives String.Empty.
                    string StartDate = SpecificPlatform.ConfigManager.GetProfileValue(fp.BankId.ToString(), "StartDate", String.Empty, ".\\isclnt.config.txt");
                    fp.StartDate = StartDate;
                    // Only the exact string "1" enables WithOld; the default "0" and any other
                    // value give false.
                    string WithOld = SpecificPlatform.ConfigManager.GetProfileValue(fp.BankId.ToString(), "WithOld", "0", ".\\isclnt.config.txt");
                    fp.WithOld = (WithOld == "1");
                }

                // Set after the override block, so no config entry can make it true.
                fp.isNewChallenge = false;
                return fp;
            }
            catch (Exception ex)
            {
                // This capture/await/throw pattern works around inability to have await and catch
                ExceptionDispatchInfo capturedException = ExceptionDispatchInfo.Capture(ex);

                // The log-then-rethrow happens only inside this guard.
                if (capturedException != null &&  capturedException.SourceException != null)
                {
                    await FtxLogger.FatalExceptionTask(LogType, capturedException.SourceException,
                        "Exception in FinnovaBaseJob.GetFinnovaParams");

                    // ExceptionDispatchInfo.Throw rethrows the original exception with its
                    // original stack trace, so the caller sees where the failure really occurred
                    // and not this catch block.
                    capturedException.Throw();
                }
            }

            return null;
        }

        /// <summary>
        /// Hands a fixed set of nine session ids to the base SaveSessions together with the run
        /// GUID and LogType.
        /// </summary>
        protected async Task SaveFinnovaSessions(string logGuid, string bankId)
        {
            // The list is rebuilt on every call, so no caller can change it between calls; ids go
            // in insertion order, with 241 last.
            var sessionList = new List<int>();
            sessionList.Add(100);
            sessionList.Add(130);
            sessionList.Add(200);
            sessionList.Add(201);
            sessionList.Add(204);
            sessionList.Add(221);
            sessionList.Add(243);
            sessionList.Add(244);
            sessionList.Add(241);

            await SaveSessions(sessionList, logGuid, LogType);
        }
    }
}
