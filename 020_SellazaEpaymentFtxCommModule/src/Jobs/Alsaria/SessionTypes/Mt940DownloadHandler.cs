/*
 * Downloads account statements from a bank web interface and converts them into MT940-style files.
 * ExecuteTask first posts an account-overview request, attaches the returned overview to the batch
 * log item and reads the account numbers from it. For each account it then posts a statement
 * request from the ini file's lastSelect date (or six months back) to today, attaches the raw
 * statement, converts it with GetMt940String, writes and confirms the file, and records today as
 * the new lastSelect. Each successful response replaces the session id held in the shared login
 * result, so each request carries the id returned by the one before. The nested Calculator keeps a
 * running balance in hundredths, which the converter rolls backward and then forward to produce
 * the opening and closing balance tags.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Alsaria;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Alsaria.SessionTypes
{
    /// <summary>
    /// Runs one statement-download session with the services, bank parameters and login result
    /// handed in by the caller; of these, only the session id of the login result is changed here.
    /// </summary>
    internal class Mt940DownloadHandler : ISessionHandler
    {
        private readonly IHelperManager _specificPlatform;
        private readonly IFtxIntraService _ftxIntraService;

        // Logger
        private readonly IFtxLogManager _ftxLogger;
        private readonly LogType _logType;

        private readonly AlsariaParams _sellazaParams;
        private readonly SessionTypeDTO _sessionType;
        private readonly AlsariaContractDTO _contract;
        /// <summary>
        /// Shared with the caller: its SessionId is sent with every request and is overwritten by
        /// the SID of every successful response.
        /// </summary>
        private readonly BaseLoginResult _loginResult;
        private readonly string _languageCode;

        /// <summary>
        /// Built in the constructor from the same platform, service and logger. It resolves the ini
        /// file, attaches files to the batch log item, creates and writes download files, and
        /// confirms them.
        /// </summary>
        private FileManager _fileManager;

        public Mt940DownloadHandler(
            IHelperManager specificPlatform,
            IFtxIntraService ftxIntraService,
            IFtxLogManager ftxLogger,
            LogType logType,
            AlsariaParams sellazaParams,
            SessionTypeDTO sessionType,
            AlsariaContractDTO contract,
            BaseLoginResult loginResult,
            string languageCode
        )
        {
            _specificPlatform = specificPlatform;
            _ftxIntraService = ftxIntraService;
            _ftxLogger = ftxLogger;
            _logType = logType;

            _sellazaParams = sellazaParams;
            _sessionType = sessionType;
            _contract = contract;
            _loginResult = loginResult;
            _languageCode = languageCode;

            _fileManager = new FileManager(specificPlatform, ftxIntraService, ftxLogger, logType);
        }

        /// <summary>
        /// Only for complex async functions
        /// </summary>
        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            // Starts as success with IspContinue; later steps overwrite the code, description and
            // status.
            var exeResult = new ExeResult { Result = { ResultCode = 0 }, Status = ExeStatus.IspContinue };

            // The ini file keeps one lastSelect date per account. It is read before each download
            // and written after each file is written.
            string iniFilePath = await _fileManager.GetIniFilePath(logGuid, contractDetail, "Alsaria.ini");

            CommResponse getKtoOverviewRes = await GetKtoOverview(logGuid);
            if (getKtoOverviewRes.Result.ResultCode != 0)
            {
                exeResult.Result.ResultCode = getKtoOverviewRes.Result.ResultCode;
                exeResult.Result.ResultDescription = getKtoOverviewRes.Result.ResultDescription;
            }
            if (getKtoOverviewRes.Result == null)
            {
                exeResult.Result.ResultCode = 99;
                exeResult.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Message = \"DownloadResponse is NULL in Mt940DownloadHandler.ExecuteTask\"", logGuid);
                exeResult.Status = ExeStatus.IspFatalError;
                return exeResult;
            }

            // The overview code becomes the task's result. Code 1 keeps the session going with
            // IspContinue, and any other non-zero code terminates it.
            exeResult.Result.ResultCode = getKtoOverviewRes.Result.ResultCode;
            exeResult.Result.ResultDescription = getKtoOverviewRes.Result.ResultDescription;
            if (getKtoOverviewRes.Result.ResultCode != 0)
            {
                exeResult.Status = getKtoOverviewRes.Result.ResultCode == 1 ? ExeStatus.IspContinue : ExeStatus.IspTerminate;
                return exeResult;
            }

            // The overview is attached before it is parsed, so it is kept even when no account
            // number can be read from it.
            bool addRes = await _fileManager.AddFile2BatchLogItem(batchLogItem, contractDetail, "Overview.Txt", getKtoOverviewRes.Data, "Alsaria.I002");
            if (!addRes)
            {
                exeResult.Result.ResultCode = 1097;
                exeResult.Result.ResultDescription = string.Format("LogGuid = \"{0}\" add file \"{1}\" to batch log item Id = \"{2}\"", logGuid, "Overview.Txt", batchLogItem.Id);
                exeResult.Status = ExeStatus.IspTerminate;
                return exeResult;
            }

            //Download for all accounts
            IEnumerable<string> kontoNumbers = GetKontoNumbers(getKtoOverviewRes.Data);

            // Becomes true once any account yields converted content. Despite its name, false
            // after the loop means no MT940 file was written, and then code 6 is reported.
            bool downloadErr = false;
            foreach (string kontoNumber in kontoNumbers)
            {
                // Lines whose first 25 characters are only spaces give empty numbers and are
                // skipped.
                if (!string.IsNullOrWhiteSpace(kontoNumber))
                {
                    //date time format dd.MM.yy
                    string tmpToDate = DateTime.Now.ToString("dd.MM.yy");
                    // The default window runs from six months before now to today, both as
                    // dd.MM.yy. The from-date is used only when the ini file has no lastSelect for
                    // this account.
                    DateTime tmpFromDateTime = DateTime.Now;
                    tmpFromDateTime = tmpFromDateTime.AddMonths(-6);
                    string tmpFromDate = tmpFromDateTime.ToString("dd.MM.yy");

                    // Bank id, contract number and account are joined with '|', so every account
                    // of every contract keeps its own lastSelect entry.
                    var iniFileContractItemKeyName = string.Format("{0}|{1}|{2}", _sellazaParams.BankId, contractDetail.Number, kontoNumber);

                    //read ini lastSelect, replace fromDate
                    tmpFromDate = _specificPlatform.ConfigManager.GetProfileValue(iniFileContractItemKeyName, "lastSelect", tmpFromDate, iniFilePath);

                    // DownloadTask turns exceptions into code -1, so the loop always gets a
                    // response back.
                    var downloadRes = await DownloadTask(logGuid, kontoNumber, tmpFromDate, tmpToDate);   //send request
                    // A failed download marks a fatal error but does not leave the loop. Later
                    // accounts are still tried, and the code stays unless a later step overwrites
                    // it.
                    if (downloadRes.Result.ResultCode != 0)
                    {
                        exeResult.Result.ResultCode = downloadRes.Result.ResultCode;
                        exeResult.Result.ResultDescription = downloadRes.Result.ResultDescription;
                        exeResult.Status = ExeStatus.IspFatalError;
                    }
                    else
                    {
                        //Add Statement file to batch log item
                        string fileName = string.Format("{0}.Txt", kontoNumber);
                        // The raw statement is attached before conversion, so it is kept even when
                        // conversion yields nothing.
                        addRes = await _fileManager.AddFile2BatchLogItem(batchLogItem, contractDetail, fileName, downloadRes.Data, "Alsaria.STMTS");
                        if (!addRes)
                        {
                            exeResult.Result.ResultCode = 1097;
                            exeResult.Result.ResultDescription = string.Format("LogGuid = \"{0}\" add file \"{1}\" to batch log item Id = \"{2}\"", logGuid, fileName, batchLogItem.Id);
                            exeResult.Status = ExeStatus.IspTerminate;
                            return exeResult;
                        }

                        //Convert response data to Mt940 format file
                        CommResponse getMt940Res = GetMt940String(downloadRes.Data); //it always generates MT940(S.051) content
                        await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" Original Content = \"{1}\", MT940 Content = \"{2}\"", logGuid, downloadRes.Data, getMt940Res.Data);

                        // The converter reports missing tags or a lack of transaction lines with
                        // code 0 and null Data, so these checks are what skip such accounts.
                        // Content of 20 characters or fewer is also treated as empty.
                        if (getMt940Res.Result.ResultCode == 0 && !string.IsNullOrEmpty(getMt940Res.Data) && getMt940Res.Data.Length > 20)
                        {
                            // From here the content is written to a new download file and
                            // confirmed. Today's date is then stored as lastSelect, so the next
                            // run for this account starts from today.
                            downloadErr = true; //if no download error, or file created error

                            //Create file4DownloadedContent
                            CommModuleFileInfo fileInfo = await _fileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);

                            //Write to file
                            bool writeFileRes = await _fileManager.Write2File(fileInfo.FullFilePath, getMt940Res.Data);
                            if (!writeFileRes)
                            {
                                exeResult.Result.ResultCode = 1097;
                                exeResult.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Cannot write in FullFilePath = \"{1}\"", logGuid, fileInfo.FullFilePath);
                                exeResult.Status = ExeStatus.IspTerminate;
                                return exeResult;
                            }

                            //quit-send
                            Result quitSendResult = await _fileManager.ConfirmReceivedFile(logGuid, fileInfo);
                            // A problem with the confirmation does not fail the task; its
                            // description is only appended to the result description.
                            if (!string.IsNullOrEmpty(quitSendResult.ResultDescription))
                            {
                                exeResult.Result.ResultDescription += "; " + quitSendResult.ResultDescription;
                            }

                            //write lastSelect in ini file
                            _specificPlatform.ConfigManager.WriteProfileValue(iniFileContractItemKeyName, "lastSelect", DateTime.Today.ToString("dd.MM.yy"), iniFilePath);
                        }
                    }
                }

                // This check runs after every account, so a code left by an earlier account is
                // logged again on each later iteration.
                if (exeResult.Result.ResultCode != 0)
                {
                    await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" ResultCode = \"{1}\", Result Description = \"{2}\"",
                         logGuid, exeResult.Result.ResultCode, exeResult.Result.ResultDescription);
                }
            }

            if (!downloadErr)
            {
                // When no account produced a file, code 6 replaces whatever code was set before,
                // and the status is left as it is.
                exeResult.Result.ResultCode = 6;
            }

            // Code 9996 from a download keeps the session going instead of ending it with the
            // fatal status set in the loop.
            if (exeResult.Result.ResultCode == 9996)
            {
                exeResult.Status = ExeStatus.IspContinue;
            }

            return exeResult;
        }

        /// <summary>
        /// Reads the account number and the balance after "Saldo:", treating that balance as the
        /// one after all listed lines. It undoes every transaction line to get the balance before
        /// them, then walks the lines from last to first. On each date change it emits :20:, :25:,
        /// :28: and an opening :60F:; each line gives a :61: and :86: pair, and a closing :62F:
        /// follows each date block.
        /// </summary>
        private CommResponse GetMt940String(string source)
        {
            // Each transaction line carries its text from column 10 over 35 characters, and that
            // text becomes the :86: content.
            const int reTextCountPosition = 10;
            const int reTextLength = 35;
            // With two decimal places, the calculator keeps amounts as whole hundredths.
            var calculator = new Calculator(2);

            var sb = new StringBuilder();

            var unfoundDates = new List<String>();

            var commResponse = new CommResponse { Result = { ResultCode = 0 } };

            int start = source.IndexOf("Konto-Nummer");
            string tmpValue;
            string tmpString;
            // Returns code 0 with only a description and null Data; ExecuteTask's non-empty check
            // then skips the account.
            if (start < 0)
            {
                commResponse.Result.ResultDescription = "No data found (tag 'Konto-Nummer')";

                return commResponse;
            }
            // Skips the 12-character tag. The account number is the rest of that line with all
            // spaces removed, so " 123 45 " becomes "12345".
            start += 12;
            string kontoNr = source.Substring(start).Split(new[] { "\r\n" }, StringSplitOptions.None)[0].Trim().Replace(" ", "");

            start = source.IndexOf("Saldo:", start);
            if (start < 0)
            {
                commResponse.Result.ResultDescription = "No data found (tag 'Saldo:')";
                return commResponse;
            }
            // Skips "Saldo:" plus one more character. The value seeds the calculator, so
            // "1,234.50" becomes 123450.
            start += 7;
            tmpValue = source.Substring(start).Split(new[] { "\r\n" }, StringSplitOptions.None)[0].Trim();
            calculator.Add(tmpValue);

            start = source.IndexOf("Betrag      Valuta", start);
            if (start < 0)
            {
                commResponse.Result.ResultDescription = "No data found (tag 'Betrag Valuta')";
                return commResponse;
            }
            // Moves past the end of the header line, then past the line beneath it, so the split
            // starts at the first transaction line.
            start = source.IndexOf("\r\n", start) + 2;
            start = source.IndexOf("\r\n", start) + 2;

            string[] tmpStringArray = source.Substring(start).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);


            long saldo = 0;

            int i;
            foreach (string tmpLine in tmpStringArray)
            {
                // Parsing stops at the first line shorter than 70 characters, and every later line
                // is ignored. Seventy characters are needed because the second date is read from
                // columns 62 to 69.
                if (tmpLine.Length < 70)
                {
                    break;
                }
                // The amount sits in columns 45 to 55 and its sign in column 56. Undoing the lines
                // adds '-' amounts back and subtracts the others, so a balance of 100000 with a
                // '-' line of 2500 becomes 102500.
                tmpValue = tmpLine.Substring(45, 11).Trim();
                if (tmpLine[56] == '-')
                {
                    saldo = calculator.Add(tmpValue);
                }
                else
                {
                    saldo = calculator.Sub(tmpValue);
                }
                unfoundDates.Add(tmpLine);
            }
            // When no line qualifies, only the description is set; the code stays 0 and Data stays
            // null.
            i = unfoundDates.Count - 1;
            if (i < 0)
            {
                commResponse.Result.ResultDescription = "Keine Umsatzzeile gefunden.";
                return commResponse;
            }
            // "*" marks that no date block has been opened yet.
            string last = "*";
            const string transactionType = "F";
            const string currency = "CHF";
            const string prozentCode = "S051";
            const string referenceBank = "NONREF";
            const string zusatzInfoTrennzeichen = "";

            // The walk runs from the last line to the first, and each amount is reapplied in the
            // direction opposite to the undo loop. The running total therefore climbs back to the
            // Saldo value by the end.
            for (; i >= 0; i--)
            {
                string unfoundDate = unfoundDates[i];
                // The first column holds dd.MM.yy; the day, month and year pairs are reordered
                // into yyMMdd.
                string date = unfoundDate.Substring(6, 2) + unfoundDate.Substring(3, 2) + unfoundDate.Substring(0, 2);
                string tag86 = unfoundDate.Substring(reTextCountPosition, reTextLength).Trim();
                string transactionAmount = unfoundDate.Substring(45, 11).Trim();
                char sign = unfoundDate[56];
                // The second date, in columns 62 to 69, is reordered into yyMMdd in the same way.
                string buchungsdatum = unfoundDate.Substring(68, 2) + unfoundDate.Substring(65, 2) + unfoundDate.Substring(62, 2);
                // On a date change, the previous block is first closed with a :62F: taken from the
                // current total. A new block then opens with the fixed :20: reference, :25: bank
                // id and account, :28: day of year, and a :60F: using that same total. C marks a
                // total of zero or more and D a negative one; the amount itself is unsigned and
                // uses a comma.
                if (last != date)
                {
                    if (last != "*")
                    {
                        string cd = calculator.VorzeichenCoD;
                        string tmpTotal = calculator.GetTotal(',');
                        tmpString = String.Format(":62{0}:{1}{2}{3}{4}\r\n", transactionType, cd, last, currency, tmpTotal);
                        sb.Append(tmpString);

                    }
                    last = date;
                    string kto = GetAuftragsNummer(date);
                    tmpString = String.Format("\r\n:20:{0}\r\n:25:{1}/{2}\r\n:28:{3}\r\n", "STARTUMS", _sellazaParams.BankId, kontoNr, kto);
                    sb.Append(tmpString);
                    string satzCod = calculator.VorzeichenCoD;
                    string satzAmount = calculator.GetTotal(',');
                    tmpString = String.Format(":60{0}:{1}{2}{3}{4}\r\n", transactionType, satzCod, last, currency, satzAmount);
                    sb.Append(tmpString);
                }
                if (sign != '-')
                {
                    calculator.Add(transactionAmount);
                }
                else
                {
                    calculator.Sub(transactionAmount);
                }
                // '-' lines become D and the others C. Thousands commas are removed and the point
                // becomes a comma, so "1,234.50" becomes "1234,50".
                sign = sign == '-' ? 'D' : 'C';
                transactionAmount = transactionAmount.Replace(",", "").Replace('.', ',');
                // The :61: line is the second date as yyMMdd, then MMdd of the first date, then D
                // or C, "F", the amount, "S051" and "NONREF", followed by "//" and an empty
                // suffix. A credit of "1234,50" thus ends in "CF1234,50S051NONREF//".
                tmpString = String.Format(":61:{0}{1}{2}{3}{4}{5}{6}//{7}\r\n", buchungsdatum, date.Substring(2), sign, transactionType, transactionAmount, prozentCode, referenceBank, zusatzInfoTrennzeichen);
                sb.Append(tmpString);
                tmpString = String.Format(":86:{0}\r\n", tag86);
                sb.Append(tmpString);
            }

            // Closes the last open block with the final total.
            if (last != "*")
            {
                string cd = calculator.VorzeichenCoD;
                string tmpTotal = calculator.GetTotal(',');
                tmpString = String.Format(":62{0}:{1}{2}{3}{4}\r\n", transactionType, cd, last, currency, tmpTotal);
                sb.Append(tmpString);

            }
            commResponse.Data = sb.ToString();

            return commResponse;
        }

        /// <summary>
        /// Reads yyMMdd as year 2000 plus yy, month and day, and returns the day of the year as
        /// invariant digits, so month 01 day 09 gives "9". Non-numeric text throws FormatException,
        /// and an impossible date throws ArgumentOutOfRangeException.
        /// </summary>
        private string GetAuftragsNummer(string buchungsdatum)   //140109  buchungsdatum
        {
            int jahr = int.Parse(buchungsdatum.Substring(0, 2)) + 2000; // 2014
            int monat = int.Parse(buchungsdatum.Substring(2, 2)); // 01
            int tag = int.Parse(buchungsdatum.Substring(4, 2)); // 09
            var dt = new DateTime(jahr, monat, tag);
            return dt.DayOfYear.ToString(CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Takes every non-empty line after the one containing "Kontonummer". Each line's first 25
        /// characters, trimmed and with spaces removed, give one account number. The Select is
        /// deferred, so a line shorter than 25 characters throws only when ExecuteTask's loop
        /// reaches it. If the header is missing, the second IndexOf searches from -1 and throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private IEnumerable<string> GetKontoNumbers(string fileContent)
        {
            int start = fileContent.IndexOf("Kontonummer");
            start = fileContent.IndexOf("\r\n", start) + 2;
            fileContent = fileContent.Substring(start);
            return fileContent.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(fileLine => fileLine.Substring(0, 25).Trim().Replace(" ", ""));
        }

        private async Task<CommResponse> GetKtoOverview(string logGuid)
        {
            var requestMessage = string.Format("https://{0}{1}", _sellazaParams.BaseUrl, _sellazaParams.Url);        // Create base URL
            var httpBody = string.Format("FUNCTION=KTOUEBERSICHT&BANK={0}&LANGUAGE={1}&VTX_SID={2}", _sellazaParams.BankName, _languageCode, _loginResult.SessionId); // Create HTTP body
            // ISO-8859-1 is used both for the request body and for decoding the response.
            Encoding encoding = Encoding.GetEncoding("ISO-8859-1");
            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" RequestMessage = \"{1}\", HttpBody = \"{2}\"", logGuid, requestMessage, httpBody);

            // Proxy credentials are sent only when a proxy user name is set; otherwise they stay
            // null.
            ICredentials credentials = null;
            if (!string.IsNullOrEmpty(_sellazaParams.HttpProxyUser))
            {
                credentials = new NetworkCredential(_sellazaParams.HttpProxyUser, _sellazaParams.HttpProxyPassword);
            }
            var xHttpWebRequestPar = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                Url = requestMessage,
                Accept = "*/*",
                ContentType = "application/x-www-form-urlencoded",
                Message = httpBody,
                RequestEncoding = encoding,
                ResponseEncoding = encoding,
                ProxyUrl = _sellazaParams.HttpProxy,
                ProxyCredentials = credentials,
                UserAgent = _sellazaParams.UserAgent
            };
            XHttpWebResponse httpRes = await _specificPlatform.HttpWebRequest.Post(xHttpWebRequestPar);
            // A null response becomes an empty string, which the parser reports as an unexpected
            // page with code 9.
            string xmlRes = httpRes != null ? httpRes.XmlData : string.Empty;      // Get response XML string.
            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, xmlRes);
            return GetKtoOverviewResponse(logGuid, xmlRes);
        }

        /// <summary>
        /// STATUS must be exactly five characters, and the digits after its first character become
        /// the result code, so "X0001" gives 1 and "X0000" gives 0. A missing status or one of the
        /// wrong length or form gives code 9. On 0, the FILE content becomes Data and the SID
        /// replaces the shared session id used by the next request; otherwise ERR_MSG becomes the
        /// description.
        /// </summary>
        private CommResponse GetKtoOverviewResponse(string logGuid, string xmlRes)
        {
            // Initial the result
            var response = new CommResponse { Result = { ResultCode = 0, ResultDescription = null } };

            // <STATUS>
            string status = StringUtil.ExtractSubString(xmlRes, "<STATUS>", "</STATUS>", 0);
            if (string.IsNullOrWhiteSpace(status))
            {
                status = "E9000";
                response.Result.ResultCode = 9;
                response.Result.ResultDescription = "Unexpected page received. (ALSARIA::GetKtoOverview)";
                return response;
            }

            if (status.Length != 5)
            {
                response.Result.ResultDescription = string.Format("Unknown STATUS: '{0}'", status);
                response.Result.ResultCode = 9;
                return response;
            }

            int result;
            if (!int.TryParse(status.Substring(1), out result))
            {
                response.Result.ResultDescription = string.Format("Unknown STATUS: '{0}'", status);
                response.Result.ResultCode = 9;
                return response;
            }

            string errorMsg = StringUtil.ExtractSubString(xmlRes, "<ERR_MSG>", "</ERR_MSG>", 0);  // error message
            string data = StringUtil.ExtractSubString(xmlRes, "<FILE>", "</FILE>", 0);
            string sid = StringUtil.ExtractSubString(xmlRes, "<SID>", "</SID>", 0);

            response.Result.ResultCode = result;
            if (result == 0)
            {
                response.Data = data;
                _loginResult.SessionId = sid;
            }
            else
            {
                response.Result.ResultDescription = errorMsg;
            }
            return response;
        }

        /// <summary>
        /// Catches every exception from the request and from parsing, logs it, and returns code -1,
        /// which ExecuteTask treats as a fatal error for that account.
        /// </summary>
        protected async Task<CommResponse> DownloadTask(string logGuid, string kontoNumber, string fromDate, string toDate)
        {
            try
            {
                CommResponse response = await HttpGetDownloadTask(logGuid, kontoNumber, fromDate, toDate);
                return response;
            }
            catch (System.Exception ex)
            {
                await _ftxLogger.FatalExceptionTask(_logType, ex, "LogGuid = \"{0}\" Exception in Mt940DownloadHandler.DownloadTask: ", logGuid);
                return new CommResponse
                {
                    Result = new Result
                    {
                        ResultCode = -1,
                        ResultDescription = string.Format("LogGuid = \"{0}\" Exception in Mt940DownloadHandler.DownloadTask: Message = \"{1}\"", logGuid, ex.Message)
                    }
                };
            }
        }

        /// <summary>
        /// Posts the statement request for one account. The dates are passed as dd.MM.yy and both
        /// amount bounds are left empty.
        /// </summary>
        private async Task<CommResponse> HttpGetDownloadTask(string logGuid, string kontoNumber, string fromDate, string toDate)
        {
            string requestMessage = string.Format("https://{0}{1}", _sellazaParams.BaseUrl, _sellazaParams.Url);  // Create base URL
            string httpBody = string.Format("FUNCTION=KTOAUSZUG&BANK={0}&LANGUAGE={1}&VTX_SID={2}&VON_DAT={3}&BIS_DAT={4}&VON_BETRAG=&BIS_BETRAG=&KONTO={5}",
                _sellazaParams.BankName, _languageCode, _loginResult.SessionId, fromDate, toDate, kontoNumber);   // Create HTTP body
            Encoding encoding = Encoding.GetEncoding("ISO-8859-1");
            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" RequestMessage = \"{1}\", HttpBody = \"{2}\"", logGuid, requestMessage, httpBody);

            ICredentials credentials = null;
            if (!string.IsNullOrEmpty(_sellazaParams.HttpProxyUser))
            {
                credentials = new NetworkCredential(_sellazaParams.HttpProxyUser, _sellazaParams.HttpProxyPassword);
            }
            var xHttpWebRequestPar = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                Url = requestMessage,
                Accept = "*/*",
                ContentType = "application/x-www-form-urlencoded",
                Message = httpBody,
                RequestEncoding = encoding,
                ResponseEncoding = encoding,
                ProxyUrl = _sellazaParams.HttpProxy,
                ProxyCredentials = credentials,
                UserAgent = _sellazaParams.UserAgent
            };
            XHttpWebResponse httpRes = await _specificPlatform.HttpWebRequest.Post(xHttpWebRequestPar);
            string xmlRes = httpRes != null ? httpRes.XmlData : string.Empty;      // Get response XML string.
            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, xmlRes);

            return await GetDownloadResponse(logGuid, xmlRes);
        }

        /// <summary>
        /// Follows the same status, data and session-id rules as GetKtoOverviewResponse. On code 0
        /// ExecuteTask uses Data as the raw statement.
        /// </summary>
        private async Task<CommResponse> GetDownloadResponse(string logGuid, string xmlRes)
        {
            // Initial the result
            var response = new CommResponse { Result = { ResultCode = 0, ResultDescription = null } };

            // <STATUS>
            string status = StringUtil.ExtractSubString(xmlRes, "<STATUS>", "</STATUS>", 0);
            if (string.IsNullOrWhiteSpace(status))
            {
                response.Result.ResultCode = 9;
                response.Result.ResultDescription = "Unexpected page received. (ALSARIA::GetDownloadResponse)";
                return response;
            }

            if (status.Length != 5)
            {
                response.Result.ResultDescription = string.Format("Unknown STATUS: '{0}'", status);
                response.Result.ResultCode = 9;
                return response;
            }

            int result;
            if (!int.TryParse(status.Substring(1), out result))
            {
                response.Result.ResultDescription = string.Format("Unknown STATUS: '{0}'", status);
                response.Result.ResultCode = 9;
                return response;
            }

            string errorMsg = StringUtil.ExtractSubString(xmlRes, "<ERR_MSG>", "</ERR_MSG>", 0);  // error message
            string data = StringUtil.ExtractSubString(xmlRes, "<FILE>", "</FILE>", 0);
            string sid = StringUtil.ExtractSubString(xmlRes, "<SID>", "</SID>", 0);

            response.Result.ResultCode = result;
            if (result == 0)
            {
                response.Data = data;
                _loginResult.SessionId = sid;
            }
            else
            {
                response.Result.ResultDescription = errorMsg;
            }
            return response;
        }

        public bool SetSessionInactive { get; private set; }

        /// <summary>
        /// Keeps a signed running total in the smallest unit, which is hundredths for two decimal
        /// places.
        /// </summary>
        private class Calculator
        {
            private readonly int _decimalPlaces;
            private int _divider;
            private decimal _cTotal;
            private decimal _dTotal;
            private long _total;


            public Calculator(int decimalPlaces)
            {
                _decimalPlaces = decimalPlaces;
                // The divider is 10 to the power of the decimal places, so 100 for two places, and
                // turns the stored total back into a decimal.
                _divider = (int)Math.Pow(10, decimalPlaces);
                _cTotal = 0.0M;
                _dTotal = 0.0M;
                _total = 0;
            }


            //Get the new total value and return
            public long Add(string amount)
            {
                // Both separators are stripped, so the text must carry exactly the configured
                // number of decimals. "1,234.50" adds 123450, whereas "12.5" would add only 125,
                // which is 1.25. A leading minus is kept by long.Parse, and other non-numeric text
                // throws FormatException.
                _total += long.Parse(amount.Replace(",", "").Replace(".", ""));
                return _total;
            }

            //Get the new total value and return
            public long Sub(string amount)
            {
                _total -= long.Parse(amount.Replace(",", "").Replace(".", ""));
                return _total;
            }

            //Return the decimal string => format is fixed
            public string GetTotal(char decimalSign)
            {
                // Divides the hundredths back into a decimal for display, e.g. 123450 becomes
                // "1234.50", then applies the requested decimal sign. The amount is unsigned; the
                // sign is given by VorzeichenCoD.
                string temp = string.Format("{0:F" + _decimalPlaces + "}", ((Decimal)Math.Abs(_total)) / _divider);
                temp = temp.Replace('.', decimalSign);
                return temp;
            }

            public string VorzeichenCoD
            {
                get
                {
                    // A total of zero counts as credit. Together with GetTotal's unsigned amount
                    // this gives the D or C mark, so a total of -2500 yields "D".
                    if (_total >= 0)
                    {
                        return "C";
                    }
                    return "D";
                }
            }

            public bool IsPlus
            {
                get
                {
                    return _total >= 0;
                }
            }
        }
    }
}
