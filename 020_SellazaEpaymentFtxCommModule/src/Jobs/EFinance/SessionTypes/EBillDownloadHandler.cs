/*
 * Downloads the e-bills of each e-bill account in a logged-in session and appends them to one
 * target file, as XML documents with Base64 payloads. ExecuteTask drives the flow. For each
 * account it fetches the list of available bills over HTTPS and merges that list with a pending
 * list kept in a per-account file. It then downloads each listed bill and removes it from the
 * pending list. Both HTTP calls use the same host and session id, and both read an error number
 * plus either an error message or a data block from marker strings in the response.
 */
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EFinance;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.CommModule.Jobs.EFinance;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;
using System;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EFinance.SessionTypes
{
    /// <summary>
    /// ExecuteTask does work only when the login result lists at least one e-bill account.
    /// </summary>
    public class EBillDownloadHandler : ISessionHandler
    {
        /// <summary>
        /// Relative path of the profile file read in the constructor, passed together with the
        /// contract's bank id and the AllFiles key.
        /// </summary>
        protected const string ConfigIniFileRelativePath = ".\\isclnt.config.txt";

        /// <summary>
        /// One entry of the bill list returned by the server. Instances are serialized to the
        /// per-account pending-list file, and their values are copied into the document header in
        /// the target file.
        /// </summary>
        public class ReceiveFileItem
        {
            public string BillerId { get; set; }
            public string TransactionId { get; set; }
            public string DeliveryDate { get; set; }
            public int FileType { get; set; }
            public int VatReadyCode { get; set; }
            public int InfoOnlyCode { get; set; }
        }

        private readonly IHelperManager _specificPlatform;
        private readonly IFtxIntraService _ftxIntraService;
        private readonly IFtxLogManager _ftxLogger;
        private readonly LogType _logType;
        private readonly SellazaParams _sellazaParams;
        private readonly SessionTypeDTO _type;
        private readonly EFinanceContractDTO _contract;
        private readonly string _sessionId;
        private readonly EFinanaceLoginResult _loginResult;
        /// <summary>
        /// True when the AllFiles profile value means yes; DownloadRgList then sends file status 2
        /// instead of 1.
        /// </summary>
        private readonly bool _allFiles;
        /// <summary>
        /// Reads and writes the target file and the pending-list files; built in the constructor
        /// from the same platform, service and logger.
        /// </summary>
        private readonly FileManager _fileManager;
        
        public bool SetSessionInactive { get; private set; }

        /// <summary>
        /// Stores the collaborators and session data as given; the only thing read here is the
        /// AllFiles profile setting.
        /// </summary>
        public EBillDownloadHandler(IHelperManager specificPlatform,
            IFtxIntraService ftxIntraService,
            IFtxLogManager ftxLogger,
            LogType logType,
            SellazaParams sellazaParams,
            SessionTypeDTO type,
            EFinanceContractDTO contract,
            string sessionId,
            EFinanaceLoginResult loginResult)
        {
            _specificPlatform = specificPlatform;
            _ftxIntraService = ftxIntraService;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _sellazaParams = sellazaParams;
            _type = type;
            _contract = contract;
            _sessionId = sessionId;
            _loginResult = loginResult;

            // A missing setting falls back to "N", which leaves _allFiles false.
            var temp = _specificPlatform.ConfigManager.GetProfileValue(contract.Contract.BankId, "AllFiles", "N", ConfigIniFileRelativePath);
            // Upper or lower case Y and J and the digit 1 count as yes; any other value, such as
            // "N", "yes" or "true", leaves _allFiles false.
            if (temp == "Y" || temp == "y" || temp == "1" || temp == "J" || temp == "j")
            {
                _allFiles = true;
            }
            else
            {
                _allFiles = false;
            }

            _fileManager = new FileManager(specificPlatform, ftxIntraService, ftxLogger, logType);
        }

        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            // With no accounts there is nothing to query, so the task stops with code 9 and a
            // fatal status before the target file is created.
            if (_loginResult.NumberOfEbillAccounts == 0)
            {
                var exeResult = new ExeResult
                {
                    Result = new Result { ResultCode = 9, ResultDescription = string.Format("E-Finance - {0} ({1})", "Error: No E-Bill-AccountId in contract", "0")  },
                    Status = ExeStatus.IspFatalError
                };
                return exeResult;
            }

            // The target file is created once per run and shared by all accounts, so every
            // downloaded bill of every account is appended to the same file.
            var targetFile = await _fileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);
            // Any failure inside this loop returns at once with a fatal status; bills already
            // appended to the target file and the pending list saved so far stay on disk.
            foreach (var account in _loginResult.EBillAccounts)
            {
                // Read list of e-bills.
                var resWebRead = await DownloadRgList(logGuid, account);
                if (resWebRead.Result.ResultCode != (int) ResultCodes.Ok)
                {
                    return new ExeResult { Result = resWebRead.Result, Status = ExeStatus.IspFatalError};
                }
                // The pending-list file is keyed by contract number and account id; for example,
                // contract 4711 and account A1 give "4711.A1.txt".
                var xmlFileName = string.Format("{0}.{1}.txt", _contract.Contract.Number, account.AccountId);
                var fileString = await _fileManager.GetFileContent(xmlFileName);
                var receiveFileList = new List<ReceiveFileItem>();
                // Items still listed in this file from an earlier run that stopped are loaded
                // first, so they are downloaded in this run too.
                if (!string.IsNullOrWhiteSpace(fileString))
                {
                    receiveFileList =
                        XmlUtil.Deserialize<List<ReceiveFileItem>>(fileString, string.Empty, string.Empty);
                }
                // The parser yields lazily; AddRange runs it here and appends the newly listed
                // bills after the carried-over ones.
                receiveFileList.AddRange(ParseRg2ReceiveFileList(resWebRead.Data));

                // The merged list is saved before any download, so a stop during the loop leaves
                // every bill not yet downloaded in the file.
                await _fileManager.Write2File(xmlFileName, XmlUtil.Serialize<List<ReceiveFileItem>>(receiveFileList));
                // Walking from the end lets RemoveAt drop the current item without shifting the
                // indices still to be visited; with three items the order is index 2, then 1, then
                // 0.
                for (var fileListIdx = receiveFileList.Count - 1; fileListIdx >= 0; fileListIdx--)
                {
                    var result4Dwld = await DownloadOneEBill(receiveFileList[fileListIdx], account, targetFile.FullFilePath);
                    if (result4Dwld.ResultCode != (int) ResultCodes.Ok)
                    {
                        return new ExeResult { Result = result4Dwld, Status = ExeStatus.IspFatalError };
                    }

                    // The list is saved again after each successful download; if that save fails,
                    // the task ends with code 9 before the item is removed.
                    if (!await _fileManager.Write2File(xmlFileName, XmlUtil.Serialize<List<ReceiveFileItem>>(receiveFileList)))
                    {
                        var exeResult = new ExeResult
                        {
                            Result = new Result
                            {
                                ResultCode = 9,
                                ResultDescription = string.Format("Cannot open (append) targetFile ({0})", targetFile.FullFilePath)
                            },
                            Status = ExeStatus.IspFatalError
                        };
                        return exeResult;
                    }
                    // An item leaves the list only after its document was appended and the list
                    // saved; the next save persists the shorter list.
                    receiveFileList.RemoveAt(fileListIdx);
                    await _fileManager.Write2File(xmlFileName, XmlUtil.Serialize<List<ReceiveFileItem>>(receiveFileList));
                }

            }
            
            // Reading the whole target file after all accounts decides between the "no data"
            // result and success.
            var targetFileContent = await _fileManager.GetFileContent(targetFile.FullFilePath);
            // An empty or whitespace-only target file yields code 97 with status IspContinue,
            // unlike the fatal status used for the other errors here.
            if (string.IsNullOrWhiteSpace(targetFileContent))
            {
                var exeResult = new ExeResult
                {
                    Result = new Result
                    {
                        ResultCode = 97,
                        ResultDescription = string.Format("E-Finance - {0} ({1})", "", "No data available")
                    },
                    Status = ExeStatus.IspContinue
                };
                return exeResult;
            }
            return new ExeResult { Result = new Result { ResultCode = (int)ResultCodes.Ok }, Status = ExeStatus.IspContinue };
        }

        /// <summary>
        /// Retrieve and save one e-bill document.
        /// The xml header and the Base64 encoded document are appended to the target file.
        /// </summary>
        private async Task<Result> DownloadOneEBill(ReceiveFileItem receiveFileItem, EFinanceEBillAccountData ebillAccount, string fileName)
        {
            CommResponse res;
            var result = new Result();

            // Both ids go into the download URL, so an item missing either one ends the whole task
            // with code 9 before any request is sent.
            if (string.IsNullOrWhiteSpace(receiveFileItem.BillerId) || string.IsNullOrWhiteSpace(receiveFileItem.TransactionId))
            {
                result.ResultCode = 9;
                result.ResultDescription =
                    string.Format("DownloadOneEBill invalid data: billerId: {0}, transactionId: {1}",
                                  receiveFileItem.BillerId,
                                  receiveFileItem.TransactionId);
                return result;
            }

            await _ftxLogger.InfoTask(_logType, string.Format(">Dwld File({0}, {1}, {2})\r\n", ebillAccount.AccountId, receiveFileItem.BillerId, receiveFileItem.TransactionId));

            res = await DownloadRg(ebillAccount.AccountId, receiveFileItem);

            if (res.Result.ResultCode != (int)ResultCodes.Ok)
            {
                result.ResultCode = res.Result.ResultCode;
                result.ResultDescription = res.Result.ResultDescription;
                return result;
            }

            // Add xml-ebill-doc-header-element and add xml-ebill-base64-data-element.
            var fileString = await _fileManager.GetFileContent(fileName);
            // The XML declaration and the opening Documents element are written only while the
            // target file is still empty, that is, before its first document.
            if (string.IsNullOrWhiteSpace(fileString))
            {
                if (!await _fileManager.AppendText(fileName, "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><Documents>"))
                {
                    result.ResultCode = 9;
                    result.ResultDescription = string.Format("Cannot open (append) targetFile ({0})", fileName);
                    return result;
                }
            }

            // The header fields come from the account and the list item. The Document element
            // opened here is closed by the payload string appended next.
            string docHeader = string.Format(
                "<Document><ebillaccount_id>{0}</ebillaccount_id><ebillaccount_name>{1}</ebillaccount_name><biller_id>{2}</biller_id><transaction_id>{3}</transaction_id><deliverydate>{4}</deliverydate><filetype>{5}</filetype><vatreadycode>{6}</vatreadycode><infoonlycode>{7}</infoonlycode>",
                ebillAccount.AccountId,
                ebillAccount.AccountName,
                receiveFileItem.BillerId,
                receiveFileItem.TransactionId,
                receiveFileItem.DeliveryDate,
                receiveFileItem.FileType,
                receiveFileItem.VatReadyCode,
                receiveFileItem.InfoOnlyCode);

            if (!await _fileManager.AppendText(fileName, docHeader))
            {
                result.ResultCode = 9;
                result.ResultDescription = string.Format("Cannot open (append) targetFile ({0})", fileName);
                return result;
            }

            // res.Data is the data block from DownloadRg, including its BEGIN_DATA and END_DATA
            // markers. It is turned into UTF-8 bytes and then Base64, so the payload goes into the
            // XML element as plain Base64 text.
            var dataBuffer = Encoding.UTF8.GetBytes(res.Data);

            string dataString = string.Format("<pfdatastream_b64>{0}</pfdatastream_b64></Document>", Convert.ToBase64String(dataBuffer));
            if (!await _fileManager.AppendText(fileName, dataString))
            {
                result.ResultCode = 9;
                result.ResultDescription = string.Format("Cannot open (append) targetFile ({0})", fileName);
                return result;
            }
            await _ftxLogger.InfoTask(_logType, ">Data of dwld saved.\r\n");
            result.ResultCode = (int)ResultCodes.Ok;
            return result;
        }

        private async Task<CommResponse> DownloadRg(string accountId, EBillDownloadHandler.ReceiveFileItem receiveFileItem)
        {
            // A new GUID tags this request's log line; it is separate from the logGuid passed to
            // ExecuteTask.
            Guid logGuid = Guid.NewGuid();
            const string httpsScheme = "https";
            // The URL combines https, the configured host and the fixed download path. The query
            // adds the session, account, biller and transaction ids and p_sess_exit=0.
            string Prefix = string.Format("{0}{1}{2}{3}{4}", httpsScheme, Uri.SchemeDelimiter, _sellazaParams.Host, "/ef/secure/fsw/appl/download", "/erechnung");
            var pars = string.Format("?p_sess_id={0}&p_ebill_account_id={1}&p_biller_id={2}&p_transaction_id={3}&p_sess_exit=0"
                , _sessionId
                , accountId
                , receiveFileItem.BillerId
                , receiveFileItem.TransactionId);
            pars = Prefix + pars;
            // ISO-8859-15 is used for both request and response text, matching the charset named
            // in ContentType.
            var responseEncoding   = Encoding.GetEncoding("ISO-8859-15");

            const ZalviRia.ServiceContracts.Data.HttpMethod method = ZalviRia.ServiceContracts.Data.HttpMethod.Get;

            var webRequestPar = new ZalviRia.ServiceContracts.Data.XHttpWebRequestPar
            {
                Method           = method,
                Url              = pars,
                Accept           = "*/*",
                ContentType      = "text/plain; charset=ISO-8859-15",
                Message          = string.Empty,
                RequestEncoding  = responseEncoding,
                ResponseEncoding = responseEncoding
            };

            var webResponse = await _specificPlatform.HttpWebRequest.Post(webRequestPar);
            // A null response is treated like an empty page, which then fails the error-number
            // check with code 99.
            var xmlResponse = webResponse?.XmlData ?? string.Empty;

            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, xmlResponse);
            // The server reports its status as a number between BEGIN_ERROR_NUMB and
            // END_ERROR_NUMB; a page without it is treated as unexpected.
            var errnumb = StringUtil.ExtractSubString(xmlResponse, "BEGIN_ERROR_NUMB", "END_ERROR_NUMB");

            var commResponse = new CommResponse { Result = new Result() };

            if (string.IsNullOrEmpty(errnumb))
            {
                commResponse.Result.ResultCode = 99;
                commResponse.Result.ResultDescription = "Unexpected page received! <ErrorCode>";
                return commResponse;
            }

            int errorCode;
            // A non-numeric value such as "x1" also gives code 99; a numeric value becomes the
            // result code unchanged.
            if (!int.TryParse(errnumb, out errorCode))
            {
                commResponse.Result.ResultCode = 99;
                commResponse.Result.ResultDescription = "Unexpected page received! <ErrorCode> Not an integer.";
                return commResponse;
            }
            commResponse.Result.ResultCode = errorCode;

            // For a code other than Ok, the message between the error markers is returned, or a
            // default text when it is blank; Data stays unset.
            if (commResponse.Result.ResultCode != (int)ResultCodes.Ok)
            {
                commResponse.Result.ResultDescription = StringUtil.ExtractSubString(xmlResponse, "BEGIN_ERROR_MSG", "END_ERROR_MSG");
                if (string.IsNullOrWhiteSpace(commResponse.Result.ResultDescription))
                {
                    commResponse.Result.ResultDescription = "unknown error. (default error text)";
                }
            }
            else
            {
                // Unlike DownloadRgList, this method cuts the data block out with IndexOf so that
                // the markers themselves stay in Data; if either marker is missing, the result is
                // code 9.
                var beginIndex = xmlResponse.IndexOf("BEGIN_DATA");
                var endIndex = xmlResponse.IndexOf("END_DATA");
                if (beginIndex < 0 || endIndex < 0)
                {
                    return new CommResponse{Result = new Result
                    {
                        ResultCode = 9,
                        ResultDescription = "'Tag' BEGIN_DATA or END_DATA not found: No data found."
                    }};
                }
                // Example: for "xxBEGIN_DATAabcEND_DATAyy", beginIndex is 2 and END_DATA starts at
                // 15. endIndex becomes 23, so the substring of length 21 is
                // "BEGIN_DATAabcEND_DATA".
                endIndex += 8;// length of "END_DATA"
                var data = xmlResponse.Substring(beginIndex,  endIndex - beginIndex);
                commResponse.Data = data;
            }
            return commResponse;
        }

        /// <summary>
        /// Wandelt den String mit "Geschet" 
        /// ex : BEGIN_NBR_OF_FILES20END_NBR_OF_FILESCRBEGIN_RG1MODE
        /// in eine Liste von Uebergabeobjekte.
        /// </summary>
        private IEnumerable<ReceiveFileItem> ParseRg2ReceiveFileList(string sourceString)
        {
            // The position of the count marker becomes the search start for the first record; if
            // that marker is missing, the list is empty.
            int startIndex = sourceString.IndexOf("BEGIN_NBR_OF_FILES");
            if (startIndex < 0) 
            {
                yield break;
            }

            // The count between the NBR_OF_FILES markers bounds the loop; a blank, non-numeric or
            // zero count yields no items.
            var fileList = StringUtil.ExtractSubString(sourceString, "BEGIN_NBR_OF_FILES", "END_NBR_OF_FILES");
            if (String.IsNullOrWhiteSpace(fileList))
            {
                yield break;
            }
            var number = 0;
            if (!Int32.TryParse(fileList, out number) || number == 0)
            {
                yield break;
            }

            // Each pass reads the six fields of one record by their markers, searching from
            // startIndex. A missing field, or an integer field that is not numeric, stops the
            // enumeration, and items already yielded are kept. For example, a count of 3 with only
            // two complete records yields two items.
            for (var i = 0; i < number; i++)
            {
                if (startIndex < 0)
                {
                    yield break;
                }

                var receiveFileData = new ReceiveFileItem();

                // Text fields lose CR, LF and surrounding blanks; FileType, VatReadyCode and
                // InfoOnlyCode must also parse as integers.
                string s = StringUtil.ExtractSubString(sourceString, "BEGIN_BILLER_ID", "END_BILLER_ID", startIndex);
                if (s == null)
                {
                    yield break;
                }
                receiveFileData.BillerId = s.Replace("\r", "").Replace("\n", "").Trim();

                s = StringUtil.ExtractSubString(sourceString, "BEGIN_TRANSACTION_ID", "END_TRANSACTION_ID", startIndex);
                if (s == null)
                {
                    yield break;
                }
                receiveFileData.TransactionId = s.Replace("\r", "").Replace("\n", "").Trim();

                s = StringUtil.ExtractSubString(sourceString, "BEGIN_DELIVERY_DATE", "END_DELIVERY_DATE", startIndex);
                if (s == null)
                {
                    yield break;
                }
                receiveFileData.DeliveryDate = s.Replace("\r", "").Replace("\n", "").Trim();

                s = StringUtil.ExtractSubString(sourceString, "BEGIN_FILE_TYPE", "END_FILE_TYPE", startIndex);
                if (s == null)
                {
                    yield break;
                }
                    s = s.Replace("\r", "").Replace("\n", "").Trim();
                var tempIntValue = 0;
                if (!Int32.TryParse(s, out tempIntValue))
                {
                    yield break;
                }
                receiveFileData.FileType = tempIntValue;

                s = StringUtil.ExtractSubString(sourceString, "BEGIN_VAT_READY", "END_VAT_READY", startIndex);
                if (s == null)
                {
                    yield break;
                }
                s = s.Replace("\r", "").Replace("\n", "").Trim();
                tempIntValue = 0;
                if (!Int32.TryParse(s, out tempIntValue))
                {
                    yield break;
                }
                receiveFileData.VatReadyCode = tempIntValue;

                s = StringUtil.ExtractSubString(sourceString, "BEGIN_INFO_ONLY", "END_INFO_ONLY", startIndex);
                if (s == null)
                {
                    yield break;
                }
                s = s.Replace("\r", "").Replace("\n", "").Trim();
                tempIntValue = 0;
                if (!Int32.TryParse(s, out tempIntValue))
                {
                    yield break;
                }
                receiveFileData.InfoOnlyCode = tempIntValue;

                // startIndex moves to this record's END_INFO_ONLY and then past its 13 characters,
                // so the next pass searches only after the current record.
                startIndex = sourceString.IndexOf("END_INFO_ONLY", startIndex);
                if (startIndex < 0 )
                {
                    yield break;
                }
                startIndex += 13;//length of "END_INFO_ONLY"
                yield return receiveFileData;
            }
            yield break;
        }

        private async Task<CommResponse> DownloadRgList(string logGuid, EFinanceEBillAccountData account)
        {
            const string httpsScheme = "https";
            string Prefix = string.Format("{0}{1}{2}{3}{4}", httpsScheme, Uri.SchemeDelimiter, _sellazaParams.Host, "/ef/secure/fsw/onl_kdl_erech", ".sw_erech_filelist_get");

            // _allFiles selects p_file_status 2, otherwise 1. Both delivery-date parameters below
            // are sent with empty values.
            int availabilityIndicator = _allFiles ? 2 : 1;

            var pars = string.Format("?p_sess_id={0}&p_ebill_account_id={1}&p_einliefer_datum_von={2}&p_einliefer_datum_bis={3}&p_file_status={4}&p_sess_exit=0"
                                     , _sessionId
                                     , account.AccountId
                                     , string.Empty
                                     , string.Empty
                                     , availabilityIndicator);
            pars = Prefix + pars;
            const ZalviRia.ServiceContracts.Data.HttpMethod method = ZalviRia.ServiceContracts.Data.HttpMethod.Get;

            await _ftxLogger.InfoTask(_logType, string.Format("Read file list for e-bill account id {0} ({1})\r\n", account.AccountId, account.AccountName));

            var responseEncoding = Encoding.GetEncoding("ISO-8859-15");
            var webRequestPar = new ZalviRia.ServiceContracts.Data.XHttpWebRequestPar
            {
                Method = method,
                Url = pars,
                Accept = "*/*",
                ContentType = "text/plain; charset=ISO-8859-15",
                Message = string.Empty,
                RequestEncoding = responseEncoding,
                ResponseEncoding = responseEncoding
            };

            var webResponse = await _specificPlatform.HttpWebRequest.Post(webRequestPar);
            var xmlResponse = webResponse?.XmlData ?? string.Empty;

            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, xmlResponse);

            // Error handling matches DownloadRg: a missing or non-numeric error number gives 99,
            // and a code other than Ok returns the server message or a default text.
            var errnumb = StringUtil.ExtractSubString(xmlResponse, "BEGIN_ERROR_NUMB", "END_ERROR_NUMB");

            var commResponse = new CommResponse();

            if (string.IsNullOrEmpty(errnumb))
            {
                commResponse.Result.ResultCode = 99;
                commResponse.Result.ResultDescription = "Unexpected page received! <ErrorCode>";
                return commResponse;
            }

            int errorCode;
            if (!int.TryParse(errnumb, out errorCode))
            {
                commResponse.Result.ResultCode = 99;
                commResponse.Result.ResultDescription = "Unexpected page received! <ErrorCode> Not an integer.";
                return commResponse;
            }
            commResponse.Result.ResultCode = errorCode;

            if (commResponse.Result.ResultCode != (int)ResultCodes.Ok)
            {
                commResponse.Result.ResultDescription = StringUtil.ExtractSubString(xmlResponse, "BEGIN_ERROR_MSG", "END_ERROR_MSG");
                if (string.IsNullOrWhiteSpace(commResponse.Result.ResultDescription))
                {
                    commResponse.Result.ResultDescription = "unknown error. (default error text)";
                }
            }
            else
            {
                // On success only the text between the data markers is kept;
                // ParseRg2ReceiveFileList then searches that text for the file-count and record
                // markers.
                commResponse.Data = StringUtil.ExtractSubString(xmlResponse, "BEGIN_DATA", "END_DATA");
            }
            return commResponse;
        }
    }
}
