/*
 * Runs one contract's CyberIbis e-banking jobs. SetData builds a LoginManager from the contract
 * and from bank parameters that GetSellazaParams derives from the contract's bank code and a local
 * config file. ExecLogin logs in, saves any new password the bank issues and stores the login
 * result. ExecuteBatchLogItem then picks a download or upload handler by session type and hands it
 * the stored login's security token. The fields _loginManager and _loginResult carry state between
 * calls, so the expected order is SetData, ExecLogin, then ExecuteBatchLogItem calls, then
 * ExecLogout; IsLoginRequiredTask reports whether the login step is still outstanding.
 */
using System.Collections.Generic;
using System;
using System.Text;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.CyberIbis;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Common.Login;
using Sellaza.Epayment.Ftx.CommModule.Jobs.CyberIbis.SessionTypes;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.CyberIbis
{
    /// <summary>
    /// Job for contracts reached through CyberIbis; bank parameters are rebuilt by GetSellazaParams
    /// each time they are needed, in SetData, ExecLogout and every GetSessionHandler call, rather
    /// than cached in a field.
    /// </summary>
    public class CyberIbisBaseJob : JobBase
    {
        /// <summary>
        /// Supplies the password and contract for login and is handed to the session handlers;
        /// ExecLogin overwrites its Password when the bank returns a new one.
        /// </summary>
        private readonly CyberIbisContractDTO _cyberIbisContractDto;
        /// <summary>
        /// Created in SetData and null until then, so ExecLogin must not run before SetData.
        /// </summary>
        private LoginManager _loginManager;
        /// <summary>
        /// Holds the latest ExecLogin result whatever its status, and is null before the first
        /// login. IsLoginRequiredTask reads its status, and GetSessionHandler takes the security
        /// token from it.
        /// </summary>
        private BaseLoginResult _loginResult;

        public CyberIbisBaseJob(IHelperManager specificPlatform, CyberIbisContractDTO cyberIbisContractDTO)
            : base(specificPlatform)
        {
            _cyberIbisContractDto = cyberIbisContractDTO;
        }

        public override async System.Threading.Tasks.Task SetData(IFtxIntraService ftxIntraService,
            IFtxLogManager ftxLogger, BatchLogDTO batchLogDto, BatchLogItemDTO batchLogItem,
            ContractDetailDTO contractDetailDto, string languageCode, LogType logType)
        {
            // The base call runs first; the LoginManager below is built afterwards from the job's
            // members, including the contract data GetSellazaParams reads.
            await base.SetData(ftxIntraService, ftxLogger, batchLogDto, batchLogItem, contractDetailDto, languageCode,
                logType);
            // The software code and version passed here are the constant overrides further down,
            // and GetSellazaParams supplies proxy, URL and bank id for this contract's bank.
            _loginManager = new LoginManager(_cyberIbisContractDto, FtxIntraService, ftxLogger, logType,
                SpecificPlatform, LanguageCode, GetSwCode(), GetSwVersion(), GetSellazaParams());
        }

        /// <summary>
        /// Builds connection parameters in three steps: proxy settings from the config file, bank
        /// name, short name, URL and CyberIbisId from a fixed table keyed by bank code, and finally
        /// an optional per-bank override of URL and CyberIbisId from config.
        /// </summary>
        private CyberIbisParams GetSellazaParams()
        {
            // Proxy address and credentials come from the WinHttpProxy section and are empty
            // strings when a key is absent; the user agent is a fixed value.
            var sellazaParams = new CyberIbisParams
            {
                HttpProxy = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "Proxy", string.Empty, @".\isclnt.config.txt"),
                HttpProxyUser = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "WinHttpSetCredentialsU", string.Empty, @".\isclnt.config.txt"),
                HttpProxyPassword = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "WinHttpSetCredentialsP", string.Empty, @".\isclnt.config.txt"),
                UserAgent = "FTX/1.0"
            };

            int bankId;
            // The return value of TryParse is ignored: a missing or non-numeric BankId leaves
            // bankId at 0, which no case matches, so the default branch runs.
            int.TryParse(ContractDetailDto.BankId, out bankId);
            sellazaParams.BankId = bankId;

            switch (sellazaParams.BankId)
            {
                case 790:
                    sellazaParams.BankName = "Berner Kantonalbank";
                    sellazaParams.ShortName = "BEKB";
                    sellazaParams.Url = "banking.bekb.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 5;
                    break;
                case 789:
                    sellazaParams.BankName = "Banque Cantonale du Jura";
                    sellazaParams.ShortName = "BCJU";
                    sellazaParams.Url = "banking.bcju.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 7;
                    break;
                case 6977:
                    sellazaParams.BankName = "Clientis Bank Thur";
                    sellazaParams.ShortName = "BAT";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 196;
                    break;
                case 6980:
                    sellazaParams.BankName = "Clientis Biene - Bank im Rheintal";
                    sellazaParams.ShortName = "BBR";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 157;
                    break;
                case 6450:
                    sellazaParams.BankName = "Clientis Bank Huttwil";
                    sellazaParams.ShortName = "BIH";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 154;
                    break;
                case 6434:
                    sellazaParams.BankName = "Clientis Bank im Thal";
                    sellazaParams.ShortName = "BIT";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 172;
                    break;
                case 6964:
                    sellazaParams.BankName = "Bank in Zuzwil";
                    sellazaParams.ShortName = "SELRIRO";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 123;
                    break;
                case 6250:
                    sellazaParams.BankName = "Clientis Banque Jura Laufon";
                    sellazaParams.ShortName = "BJL";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 112;
                    break;
                case 6588:
                    sellazaParams.BankName = "Clientis Bank Leerau";
                    sellazaParams.ShortName = "BLK";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 133;
                    break;
                case 6858:
                    sellazaParams.BankName = "Clientis BS Bank Schaffhausen";
                    sellazaParams.ShortName = "BSB";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 127;
                    break;
                case 6888:
                    sellazaParams.BankName = "Clientis Bezirkssparkasse Uster";
                    sellazaParams.ShortName = "BSU";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 162;
                    break;
                case 6808:
                    sellazaParams.BankName = "Clientis Bank Sparhafen Zürich";
                    sellazaParams.ShortName = "BSZ";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 187;
                    break;
                case 6955:
                    sellazaParams.BankName = "Clientis Bank Toggenburg";
                    sellazaParams.ShortName = "CBT";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 147;
                    break;
                case 6182:
                    sellazaParams.BankName = "Caisse d'Epargne du District de Cossonay";
                    sellazaParams.ShortName = "CCO";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 179;
                    break;
                case 6240:
                    sellazaParams.BankName = "Clientis Caisse d'Epargne du District de Courtelary";
                    sellazaParams.ShortName = "CEC";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 139;
                    break;
                case 6163:
                    sellazaParams.BankName = "Clientis Caisse d'Epargne de la Ville de Fribourg";
                    sellazaParams.ShortName = "CEF";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 119;
                    break;
                case 6156:
                    sellazaParams.BankName = "Clientis Caisse d'Epargne de Prez, Corserey et Noréaz";
                    sellazaParams.ShortName = "CEP";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 153;
                    break;
                case 6168:
                    sellazaParams.BankName = "Caisse d'Epargne de Siviriez";
                    sellazaParams.ShortName = "CES";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 150;
                    break;
                case 6575:
                    sellazaParams.BankName = "Clientis Bank Küttingen-Erlinsbach";
                    sellazaParams.ShortName = "CKE";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 171;
                    break;
                case 6180:
                    sellazaParams.BankName = "Clientis Crédit Mutuel de la Vallée S.A.";
                    sellazaParams.ShortName = "CMV";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 181;
                    break;
                case 8397:
                    sellazaParams.BankName = "DC Bank";
                    sellazaParams.ShortName = "DCB";
                    sellazaParams.Url = "banking.dcbank.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 74;
                    break;
                case 6935:
                    sellazaParams.BankName = "Clientis Ersparnisanstalt Oberuzwil";
                    sellazaParams.ShortName = "EAO";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 193;
                    break;
                case 6670:
                    sellazaParams.BankName = "Clientis EB Entlebucher Bank";
                    sellazaParams.ShortName = "EBS";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 194;
                    break;
                case 6387:
                    sellazaParams.BankName = "Ersparniskasse Affoltern i. E.";
                    sellazaParams.ShortName = "EKA";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 125;
                    break;
                case 6835:
                    sellazaParams.BankName = "Clientis Ersparniskasse Schaffhausen";
                    sellazaParams.ShortName = "EKS";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 143;
                    break;
                case 6807:
                    sellazaParams.BankName = "GRB Glarner Regionalbank";
                    sellazaParams.ShortName = "GRB";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 169;
                    break;
                case 6875:
                    sellazaParams.BankName = "Leihkasse Stammheim";
                    sellazaParams.ShortName = "LKS";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 144;
                    break;
                case 6830:
                    sellazaParams.BankName = "Lienhardt & Partner Privatbank Zürich AG";
                    sellazaParams.ShortName = "LPZ";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 164;
                    break;
                case 6327:
                    sellazaParams.BankName = "Obersimmentalische Volksbank";
                    sellazaParams.ShortName = "OVZ";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 198;
                    break;
                case 6828:
                    sellazaParams.BankName = "Clientis Regiobank Männedorf";
                    sellazaParams.ShortName = "RBM";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 191;
                    break;
                case 6342:
                    sellazaParams.BankName = "SB Saanen Bank";
                    sellazaParams.ShortName = "SBS";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 195;
                    break;
                case 6666:
                    sellazaParams.BankName = "Sparkasse Engelberg";
                    sellazaParams.ShortName = "SKE";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 173;
                    break;
                case 6824:
                    sellazaParams.BankName = "Clientis Sparkasse Horgen AG";
                    sellazaParams.ShortName = "SKH";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 189;
                    break;
                case 6886:
                    sellazaParams.BankName = "Clientis Sparkasse Küsnacht ZH";
                    sellazaParams.ShortName = "SKK";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 190;
                    break;
                case 6428:
                    sellazaParams.BankName = "Clientis Sparkasse Oftringen";
                    sellazaParams.ShortName = "SKO";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 188;
                    break;
                case 6633:
                    sellazaParams.BankName = "Sparkasse Schwyz";
                    sellazaParams.ShortName = "SKS";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 166;
                    break;
                case 8396:
                    sellazaParams.BankName = "Spar- und Leihkasse Gürbental SLG";
                    sellazaParams.ShortName = "SLG";
                    sellazaParams.Url = "banking.slguerbetal.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 41;
                    break;
                case 6363:
                    sellazaParams.BankName = "Spar + Leihkasse Münsingen";
                    sellazaParams.ShortName = "SLM";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 126;
                    break;
                case 6374:
                    sellazaParams.BankName = "Spar- und Leihkasse Riggisberg";
                    sellazaParams.ShortName = "SLR";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 197;
                    break;
                case 6814:
                    sellazaParams.BankName = "Clientis Sparcassa 1816";
                    sellazaParams.ShortName = "SPC";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 142;
                    break;
                case 6186:
                    sellazaParams.BankName = "Clientis Sparkasse Sense";
                    sellazaParams.ShortName = "SSB";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 120;
                    break;
                case 6380:
                    sellazaParams.BankName = "Spar + Leihkasse Steffisburg";
                    sellazaParams.ShortName = "STE";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 168;
                    break;
                case 6850:
                    sellazaParams.BankName = "Clientis Sparkasse Zürcher Oberland";
                    sellazaParams.ShortName = "SZO";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 161;
                    break;
                case 6866:
                    sellazaParams.BankName = "Clientis Spar- und Leihkasse Thayngen";
                    sellazaParams.ShortName = "THA";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 152;
                    break;
                case 6690:
                    sellazaParams.BankName = "Clientis Triba Partner Bank";
                    sellazaParams.ShortName = "TPB";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 165;
                    break;
                case 6950:
                    sellazaParams.BankName = "Vadian Bank";
                    sellazaParams.ShortName = "VAD";
                    sellazaParams.Url = "banking.vadianbank.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 58;
                    break;
                case 8821:
                    sellazaParams.BankName = "Voralberger Landes- und Hypothekenbank";
                    sellazaParams.ShortName = "VLH";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 129;
                    break;
                case 8328:
                    sellazaParams.BankName = "Caisse d'Epargne de Vuisternens - dt - Romont";
                    sellazaParams.ShortName = "VUI";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 140;
                    break;
                case 6877:
                    sellazaParams.BankName = "ZLB Zürcher Landbank";
                    sellazaParams.ShortName = "ZLB";
                    sellazaParams.Url = "bank1.netbanking.ch/cyberibis/";
                    sellazaParams.CyberIbisId = 146;
                    break;
                // Unknown codes get generated values. Example: BankId "1234" gives BankName and
                // ShortName "Bank mit BC 1234", a host path built from the code, and CyberIbisId
                // 0. The raw string is formatted here, so BankId "abc" (parsed as 0) still shows
                // "abc".
                default:
                    sellazaParams.BankName = string.Format("Bank mit BC {0}", ContractDetailDto.BankId);
                    sellazaParams.ShortName = sellazaParams.BankName;
                    sellazaParams.Url = string.Format("banking.bc{0}.ch/cyberibis/", ContractDetailDto.BankId);
                    sellazaParams.CyberIbisId = 0;
                    break;
            }

            // The override section is named by the raw bank code string, not by the parsed number.
            var bankCode = ContractDetailDto.BankId;

            // The default "N" keeps the table values; the override applies only when the value is
            // "Y" in either case, since it is upper-cased before comparing.
            if (SpecificPlatform.ConfigManager.GetProfileValue(bankCode, "OverwriteParameters", "N", @"IsClnt.Config.txt").ToUpper() == "Y")
            {
                // The URL is replaced even when the key is missing, leaving it empty, so an
                // override section should give a host path in the same form as the table, ending
                // in "/".
                sellazaParams.Url = SpecificPlatform.ConfigManager.GetProfileValue(bankCode, "URL", string.Empty, @"IsClnt.Config.txt");

                var cyberIbisIdAsString = SpecificPlatform.ConfigManager.GetProfileValue(bankCode, "CyberIbisId", string.Empty, @"IsClnt.Config.txt");
                // int.Parse throws a FormatException when the key is absent (empty default) or not
                // numeric, so an enabled override must supply both URL and CyberIbisId.
                sellazaParams.CyberIbisId = int.Parse(cyberIbisIdAsString);
            }
            return sellazaParams;
        }

        /// <summary>
        /// Jobs of this type report RunAttended as their execution state.
        /// </summary>
        public override ExecStateDTO UserInteractionRequired
        {
            get { return ExecStateDTO.RunAttended; }
        }

        /// <summary>
        /// Passed to the LoginManager in SetData together with the version below.
        /// </summary>
        internal override string GetSwCode()
        {
            return "FTX";
        }

        internal override string GetSwVersion()
        {
            return "2.1.50.0";
        }

        /// <summary>
        /// Logs in through the LoginManager, writes a changed password back to the contract and to
        /// the service, saves the session list on success, and keeps the result for later calls.
        /// </summary>
        public override async System.Threading.Tasks.Task<ExeResult> ExecLogin(BatchLogItemDTO item)
        {
            // A fresh GUID tags every log line of this call so the entry and exit messages can be
            // matched.
            var logGuid = Guid.NewGuid().ToString();

            await FtxLogger.DebugTask(LogType,
                "LogGuid = \"{0}\" Entered CyberIbisBaseJob.ExecLogin: BatchLogDTO.Id = \"{1}\" CyberIbisContractDTO.Number = \"{2}\"",
                logGuid, BatchLogDto.Id, _cyberIbisContractDto.Contract.Number);

            // The item is stored on the job before login so the LoginManager and later base calls
            // work with the current batch item.
            BatchLogItemDto = item;
            var baseLoginResult = await _loginManager.LoginTask(logGuid, _cyberIbisContractDto.Password,
                _cyberIbisContractDto.Contract,
                BatchLogDto, BatchLogItemDto,
                null, null);

            // A non-empty NewPassword means the bank changed the password during login; it is
            // saved at once so the next login uses the new value.
            if (!string.IsNullOrEmpty(baseLoginResult.NewPassword))
            {
                _cyberIbisContractDto.Password = baseLoginResult.NewPassword;
                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\"  Call FtxIntraService.SaveContractExt", logGuid);
                await FtxIntraService.SaveContract(_cyberIbisContractDto);
            }

            // Sessions are saved only when login ended with IspContinue; any other status skips
            // this step.
            if (baseLoginResult.Status == ExeStatus.IspContinue)
            {
                await SaveSessions(logGuid);
            }

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit FinnovaStandardJob.ExecLogin:  ExeStatus = \"{1}\"", logGuid, baseLoginResult.Status);

            // Stored for every status, so after a failed login IsLoginRequiredTask still returns
            // true.
            _loginResult = baseLoginResult;

            return new ExeResult
            {
                Status = baseLoginResult.Status,
                // A cancelled login has no result; ExeResult keeps its empty one.
                Result = baseLoginResult.Result ?? new Result()
            };
        }

        /// <summary>
        /// A login is required until ExecLogin has ended with IspContinue.
        /// </summary>
        public override async System.Threading.Tasks.Task<bool> IsLoginRequiredTask()
        {
            // True before any login and after any login whose status was not IspContinue; false
            // only after a login that ended with IspContinue.
            return _loginResult == null || _loginResult.Status != ExeStatus.IspContinue;
        }

        /// <summary>
        /// Passes a fixed list of three session type codes, together with the log type, to the base
        /// SaveSessions overload.
        /// </summary>
        private async System.Threading.Tasks.Task SaveSessions(string logGuid)
        {
            var types = new List<int>
            {
                100,
                200,
                201
            };
            await SaveSessions(types, logGuid, LogType);
        }

        /// <summary>
        /// Posts an empty body to the bank's logout page; the URL comes from a fresh
        /// GetSellazaParams call, so the same config override applies as at login, and the response
        /// is not inspected.
        /// </summary>
        public override async System.Threading.Tasks.Task ExecLogout()
        {
            var uri = string.Format("https://{0}logout.jspa", GetSellazaParams().Url);

            // Request and response are both encoded and decoded with ISO-8859-1.
            var encoding = Encoding.GetEncoding("ISO-8859-1");
            const string queryString = "";
            var webRequestPar = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                Url = uri,
                Accept = "*/*",
                ContentType = "text/plain; charset=ISO-8859-15",
                Message = queryString,
                RequestEncoding = encoding,
                ResponseEncoding = encoding
            };
            await SpecificPlatform.HttpWebRequest.Post(webRequestPar);
        }

        /// <summary>
        /// Runs one batch item: marks it running, lets the handler for its session type do the
        /// work, optionally marks the session inactive, then writes the outcome back and saves the
        /// item.
        /// </summary>
        public override async System.Threading.Tasks.Task ExecuteBatchLogItem(BatchLogItemDTO item)
        {
            // A null item is logged as fatal and rejected before any state on the job or item
            // changes.
            if (item == null)
            {
                await FtxLogger.FatalTask(LogType, "ArgumentNullException in CyberIbisBaseJob.ExecuteBatchLogItem: BatchLogItemDTO is mandatory!");
                throw new ArgumentNullException("item", "BatchLogItemDTO is mandatory!");
            }

            var logGuid = Guid.NewGuid().ToString();

            await FtxLogger.DebugTask(LogType,
                "LogGuid = \"{0}\" Entered CyberIbisBaseJob.ExecuteBatchLogItem: BatchLogDTO.Id = \"{1}\" BatchLogItemDTO.Id = \"{2}\" BatchLogItemDTO.Type = \"{3}\"",
                logGuid, BatchLogDto.Id, item.Id, item.Type);

            // StartedAt and Running are set on the stored item before the handler runs, so a save
            // during the handler already shows the item as started.
            BatchLogItemDto = item;
            BatchLogItemDto.StartedAt = DateTime.Now;
            BatchLogItemDto.State = ItemExecStateDTO.Running;

            var result = new ExeResult
            {
                Status = ExeStatus.IspTerminate,
                Result =
                {
                    ResultCode = 99,
                    ResultDescription = string.Empty
                }
            };

            // GetSessionHandler returns null for any session type other than the three it
            // supports.
            var sessionHandler = GetSessionHandler(item.Type);

            if (sessionHandler != null)
            {
                // The handler's result replaces the initial one entirely.
                result = await sessionHandler.ExecuteTask(logGuid, ContractDetailDto, BatchLogItemDto);
                // The session is set inactive only when the handler asks for it and its ResultCode
                // is 1; any other code leaves the session as it is.
                if (sessionHandler.SetSessionInactive && result.Result.ResultCode == 1)
                {
                    await SetSessionInactive(item.Type);
                }
            }
            else
            {
                // Unsupported types end as IspFatalError with ResultCode 9, and the log GUID is
                // copied into the description so the entry can be found in the log.
                await FtxLogger.FatalTask(LogType,
                    "LogGuid = \"{0}\" Message = \"Not supported SessionTypeDTO!\"", logGuid);
                result = new ExeResult
                {
                    Status = ExeStatus.IspFatalError,
                    Result =
                    {
                        ResultCode = 9,
                        ResultDescription = string.Format("LogGuid = \"{0}\" Not supported SessionTypeDTO!", logGuid)
                    }
                };
            }

            // UpdateState runs before SaveTask, so the saved item carries the state derived from
            // this result.
            UpdateState(item, result);
            await SaveTask(item, LogType);

            await FtxLogger.DebugTask(LogType,
                "LogGuid = \"{0}\" Exit CyberIbisBaseJob.ExecuteBatchLogItem: BatchLogItemDTO.State = \"{1}\" BatchLogItemDTO.DetailInfo = \"{2}\"",
                logGuid, item.State, item.DetailInfo);
        }

        /// <summary>
        /// Creates a new handler per call for the given session type, passing freshly built bank
        /// parameters and the login data from the last ExecLogin.
        /// </summary>
        private ISessionHandler GetSessionHandler(SessionTypeDTO type)
        {
            ISessionHandler handler;

            switch (type)
            {
                case SessionTypeDTO.InMt940:
                    // The cast requires that ExecLogin has run and stored a CyberIbisLoginResult:
                    // a null _loginResult throws NullReferenceException here, and any other result
                    // type throws InvalidCastException.
                    handler = new Mt940DownloadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, GetSellazaParams(), type, _cyberIbisContractDto, ((CyberIbisLoginResult)_loginResult).SecurityToken);
                    break;
                case SessionTypeDTO.InEsr:
                    handler = new BesrDownloadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, GetSellazaParams(), type, _cyberIbisContractDto, ((CyberIbisLoginResult)_loginResult).SecurityToken);
                    break;
                case SessionTypeDTO.OutDta:
                    // The upload handler takes the whole login result through "as", so a result of
                    // another type arrives as null instead of throwing here; note its constructor
                    // takes FtxIntraService before SpecificPlatform.
                    handler = new DtaUploadHandler(FtxIntraService, SpecificPlatform, FtxLogger, LogType, GetSellazaParams(), _loginResult as CyberIbisLoginResult);
                    break;
                default:
                    // Returning null here is what makes ExecuteBatchLogItem report the type as not
                    // supported.
                    return null;
            }

            return handler;
        }
    }
}
