/*
 * Downloads MT940 statements day by day for each account in the account list and joins the
 * non-empty files into one text, which is saved at the end. An ini section built from bank,
 * contract and account stores the last day of a successful run, and that day sets where the next
 * run starts; without it the run starts 62 days back. Each day is one form POST whose reply is
 * parsed into a Response. A failing day ends the day loop for that account, but the remaining
 * accounts are still processed.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco;
using SessionSharedData = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco.SessionSharedData;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Sobaco.SessionTypes
{
    public class Mt940DownloadHandler : DownloadHandlerBase, ISessionHandler
    {
        public Mt940DownloadHandler(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, FileManager fileManager, SobacoParams sobacoParams, SessionSharedData sharedData, AccountListResult accountListResponse)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType, sobacoParams, accountListResponse, fileManager, sharedData)
        {
        }

        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            #region == validate ==

            // If the account list call failed, no download is attempted and its result is returned
            // as a fatal error.
            if (AccountListResponse.Result.Result.ResultCode != 0)
            {
                return new ExeResult { Result = AccountListResponse.Result.Result, Status = ExeStatus.IspFatalError };
            }

            #endregion

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Start download MT940", logGuid);

            string account;
            string content = string.Empty;
            string info = string.Empty;
            // One timestamp serves as the end of every account's range and as the LastDay value
            // written back.
            var currentDateTime = DateTime.Now;

            // Declared outside the loops so that, after the day loop, it holds the reply for the
            // last day requested.
            Response response = null;
            foreach (var tempAccount in AccountListResponse.Accounts)
            {
                account = tempAccount;
                var section = string.Format("B{0}_C{1}_K{2}", contractDetail.BankId, contractDetail.Number, account);
                var startDateTime = GetStartDate(section, currentDateTime);

                var tempDateTime = startDateTime;
                // Start and end date are equal, so each request covers one day, and today is
                // included. Example: LastDay 08.03 and now 10.03 14:00 gives requests for 08.03,
                // 09.03 and 10.03, so the stored day is fetched again.
                while (tempDateTime <= currentDateTime)
                {
                    response = await DownloadTask(logGuid, contractDetail.Number, account, tempDateTime, tempDateTime, SharedData);
                    if (!String.IsNullOrEmpty(response.File))
                    {
                        content += "\r\n";
                        // CRLF pairs are kept via a placeholder, while lone LF characters and tabs
                        // are removed.
                        response.File = response.File.Replace("\r\n", "@@").Replace("\n", "").Replace("\t", "").Replace("@@", "\r\n");
                        content += response.File;
                        content += "\r\n";
                    }
                    // The file is appended before this check, so data from a failing reply is
                    // still kept.
                    if (response.Result.ResultCode != 0) break;
                    if (!String.IsNullOrEmpty(response.Result.ResultDescription))
                    {
                        info += String.Format("call with '{0}'; '{1}'; '{2}': message: '{3}'\r\n", account, tempDateTime.ToString("dd.MM.yyyy"), tempDateTime.ToString("dd.MM.yyyy"), response.Result.ResultDescription);
                    }
                    tempDateTime = tempDateTime + TimeSpan.FromDays(1);
                }

                // content accumulates across accounts, so text from an earlier account also
                // satisfies this check.
                if ((response != null) && (response.Result.ResultCode == 0) && (!String.IsNullOrEmpty(content)))
                {
                    SpecificPlatform.ConfigManager.WriteProfileValue(section, "LastDay", currentDateTime.ToString("dd.MM.yyyy"), ".\\Sobaco.Ini");
                }
            }

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Info = \"{1}\"", logGuid, info);
            return await SaveDownloadedContent(logGuid, content);
        }

        private async Task<Response> DownloadTask(string logGuid, string contract, string account, DateTime startDateTime, DateTime endDateTime, SessionSharedData sharedData)
        {
            var serverAnswer = new Response();

            var postParams = String.Format("accountMT940ByUser={0}&dateFromMT940={1}&dateToMT940={2}&func=downloadMT940", account, startDateTime.ToString("dd.MM.yyyy"), endDateTime.ToString("dd.MM.yyyy"));
            var url = String.Format("https://{0}/controlCC/downloadMT940", SobacoParams.Url);
            CommResponse result = await PostTask(logGuid, url, postParams);
            // Records the time of the last server call in the shared session data after each POST.
            sharedData.LastCall = DateTime.Now;

            serverAnswer.Result = GetGeneralResult(result.Data);
            // On a general failure the reply is not parsed further.
            if (serverAnswer.Result.ResultCode != 0) return serverAnswer;

            serverAnswer = GetServerAnswer(result.Data, contract);
            // Code 9 with next-URL code 7 and a German, Italian or French "no MT940 available"
            // text counts as an empty day, not a failure. The description stays set, so it is
            // still logged in info.
            if ((serverAnswer.Result.ResultCode == 9) && (serverAnswer.NextUrlCode == 7) && ((serverAnswer.Result.ResultDescription.IndexOf("Kein MT940 ist verfügbar.", StringComparison.Ordinal) != -1) || (serverAnswer.Result.ResultDescription.IndexOf("Nessun MT940 disponibile.", StringComparison.Ordinal) != -1) || (serverAnswer.Result.ResultDescription.IndexOf("Aucuns MT940 ne sont disponibles.", StringComparison.Ordinal) != -1)))
            {
                serverAnswer.Result.ResultCode = 0;
            }

            return serverAnswer;
        }

        private DateTime GetStartDate(string section, DateTime endDate)
        {
            // The default is formatted and passed as the ini fallback, so a missing entry parses
            // back to that day at midnight; an unparsable entry also falls back to it.
            var startDate = endDate - TimeSpan.FromDays(62);
            var lastDay = startDate.ToString("dd.MM.yyyy");
            DateTime storedDate;
            if (DateTime.TryParseExact(SpecificPlatform.ConfigManager.GetProfileValue(section, "LastDay", lastDay, ".\\Sobaco.Ini"), "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out storedDate))
            {
                return storedDate;
            }
            return startDate.Date;
        }

        public bool SetSessionInactive
        {
            get { return false; }
        }
    }
}
