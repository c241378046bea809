/*
 * Downloads one kind of bank file or message list from the e-banking server over HTTPS and turns
 * the XML reply into a CommResponse. DownloadTask is the entry point. HttpGetDownloadTask builds
 * the URL from the configured ServerType and from the query that GetQueryString picks for the
 * session type, posts it through the platform's HTTP helper and returns the raw XML.
 * GetDownloadResponse then reads ErrorCode, ErrorDescription and the payload node, and reshapes
 * the payload for each session type. GetReportType supplies the two report names that both steps
 * need for the securities session types.
 */
using System;
using System.Text;
using System.Net;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking;
using ZalviRia.ServiceContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking.SessionTypes
{
    public class Downloader
    {
        #region Constructor

        /// <summary>
        /// Stores the dependencies that the request and logging steps use. ftxIntra is passed only
        /// to the FileManager, which is built from the same platform, logger and log type.
        /// </summary>
        public Downloader(IHelperManager specificPlatform, IFtxIntraService ftxIntra, IFtxLogManager ftxLogger, LogType logType, SellazaEbankingParams ebankingParams)
        {
            SpecificPlatform = specificPlatform;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _ebankingParams = ebankingParams;
            FileManager = new FileManager(specificPlatform, ftxIntra, ftxLogger, logType);
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Fixed at true; no code in this class reads it.
        /// </summary>
        public bool SetSessionInactive
        {
            get { return true; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Runs the request and the parsing in that order and turns any exception into a response
        /// instead of letting it escape. This includes the "Unknown Downloadtype" exceptions thrown
        /// by GetQueryString. Callers therefore always get a CommResponse with a Result set.
        /// </summary>
        protected async Task<CommResponse> DownloadTask(string logGuid, SessionTypeDTO sessionType, bool useDownloadParameters, DownloadParameter downloadParameters)
        {
            CommResponse commResponse = new CommResponse();
            try
            {
                string xml = await HttpGetDownloadTask(logGuid, sessionType, useDownloadParameters, downloadParameters);
                commResponse = GetDownloadResponse(logGuid, xml, sessionType);
            }
            catch (Exception ex)
            {
                // A new response replaces anything assigned before the failure, so Data stays
                // unset. ResultCode -1 marks an exception, apart from the bank's own codes and the
                // 99 and 5000 set in GetDownloadResponse.
                commResponse = new CommResponse();
                commResponse.Result = new Result { ResultCode = -1, ResultDescription = String.Format("LogGuid = \"{0}\" Exception in SellazaFileManager.DownloadTask: Message = \"{1}\"", logGuid, ex.Message) };
                await _ftxLogger.FatalExceptionTask(_logType, ex, "LogGuid = \"{0}\" Exception in SellazaFileManager.DownloadTask: ", new object[] { logGuid });
            }
            return commResponse;
        }

        /// <summary>
        /// Normalises every line ending to CRLF by first mapping all three forms to one marker and
        /// then expanding it. Mapping first stops an existing "\r\n" from being doubled. For
        /// example, "a\rb\nc\r\nd" becomes "a\r\nb\r\nc\r\nd".
        /// </summary>
        protected string SetCRLF(string content)
        {
            content = content.Replace("\r\n", "<CRLF>");
            content = content.Replace("\r", "<CRLF>");
            content = content.Replace("\n", "<CRLF>");
            content = content.Replace("<CRLF>", "\r\n");
            return content;
        }

        #endregion Methods

        #region Private

        /// <summary>
        /// Result codes follow a fixed order. Code 99 is set when ErrorCode is missing or not an
        /// integer. A non-zero bank code is passed through with its description. Code 5000 is set
        /// when a message or category reply lacks its expected node. Only code 0 with a payload
        /// sets Data; after that, MT940 replies for two bank ids may have their :25: tags
        /// rewritten.
        /// </summary>
        private CommResponse GetDownloadResponse(string logGuid, string xml, SessionTypeDTO sessionType)
        {
            var response = new CommResponse();
            response.Result = new Result();
            string errorCode = XmlUtil.GetFirstOrDefaultNodeValue(xml, "ErrorCode", String.Empty);
            // An absent ErrorCode node means the reply is not the expected XML page, for example
            // an empty string from a failed request.
            if (String.IsNullOrEmpty(errorCode))
            {
                response.Result.ResultCode = 99;
                response.Result.ResultDescription = String.Format("LogGuid = \"{0}\" Unexpected page received! <ErrorCode>", logGuid);
                return response;
            }
            int resultCode;
            if (!int.TryParse(errorCode, out resultCode))
            {
                response.Result.ResultCode = 99;
                response.Result.ResultDescription = String.Format("LogGuid = \"{0}\" Unexpected page received! <ErrorCode> Not an integer.", logGuid);
                return response;
            }
            response.Result.ResultCode = resultCode;
            response.Result.ResultDescription = XmlUtil.GetFirstOrDefaultNodeValue(xml, "ErrorDescription", String.Empty);
            // Bank errors leave Data null and keep the bank's ErrorDescription. A generic text is
            // used only when that description is empty.
            if (response.Result.ResultCode != 0)
            {
                if (String.IsNullOrEmpty(response.Result.ResultDescription))
                {
                    response.Result.ResultDescription = String.Format("LogGuid = \"{0}\" Message = \"ErrorDescription not found\"", logGuid);
                }
                return response;
            }

            switch (sessionType)
            {
                // For the category list, the whole XML is handed on unchanged as Data. It is only
                // rejected with 5000 when no PARENT_CATE_CD node is present.
                case SessionTypeDTO.InBankdocCat:
                    if (String.IsNullOrEmpty(XmlUtil.GetFirstOrDefaultNodeValue(xml, "PARENT_CATE_CD", String.Empty)))
                    {
                        response.Result.ResultCode = 5000;
                    }
                    else
                    {
                        response.Data = xml;
                    }
                    break;

                // Both message kinds keep the full XML as Data, and both need at least one
                // SHME_SUBJECT node.
                case SessionTypeDTO.InMsgs:
                case SessionTypeDTO.InMailMsgs:
                    if (String.IsNullOrEmpty(XmlUtil.GetFirstOrDefaultNodeValue(xml, "SHME_SUBJECT", String.Empty)))
                    {
                        response.Result.ResultCode = 5000;
                    }
                    else
                    {
                        response.Data = xml;
                    }
                    break;

                case SessionTypeDTO.InMt515:
                case SessionTypeDTO.InMt535:
                case SessionTypeDTO.InMt536:
                case SessionTypeDTO.InMt566:
                case SessionTypeDTO.InMt320:
                case SessionTypeDTO.InMt330:
                case SessionTypeDTO.InMt350:
                case SessionTypeDTO.InMt590:
                case SessionTypeDTO.InMt900:
                case SessionTypeDTO.InMt910:
                case SessionTypeDTO.InMt300:

                    // The securities reports arrive inside EXPORT_DATA wrapped in entity-escaped
                    // REPORT, REPORT_TYPE and REPORT_DATA tags. The replacements below strip that
                    // wrapper and keep only the report text.
                    String reportType;
                    String sellazaReportTypeString;
                    this.GetReportType(sessionType, out reportType, out sellazaReportTypeString);
                    response.Data = XmlUtil.GetFirstOrDefaultNodeValue(xml, "EXPORT_DATA", String.Empty);
                    // Here "&#13;" becomes "\n\r" (LF before CR), unlike the default branch, which
                    // writes "\r". This order is what the securities reports get and what later
                    // parsing receives.
                    response.Data = response.Data.Replace("&#13;", "\n\r");
                    response.Data = response.Data.Replace("&lt;REPORT&gt;", String.Empty);
                    if (String.IsNullOrEmpty(sellazaReportTypeString))
                    {
                        response.Data = response.Data.Replace("&lt;REPORT_TYPE&gt;", String.Empty);
                        response.Data = response.Data.Replace("&lt;/REPORT_TYPE&gt;", String.Empty);
                    }
                    else
                    {
                        // For InMt535 this removes the exact text "&lt;REPORT_TYPE&gt;MT
                        // 535&lt;/REPORT_TYPE&gt;", using the spaced name from GetReportType.
                        string s = (String.Format("&lt;REPORT_TYPE&gt;{0}&lt;/REPORT_TYPE&gt;", sellazaReportTypeString));
                        response.Data = response.Data.Replace(s, String.Empty);
                    }
                    response.Data = response.Data.Replace("&lt;REPORT_DATA&gt;", String.Empty);
                    response.Data = response.Data.Replace("&lt;/REPORT_DATA&gt;", String.Empty);
                    response.Data = response.Data.Replace("&lt;/REPORT&gt;", String.Empty);
                    break;

                // Covers InMt940, InEsr, InMt571, InIpi and InLsvPlusEsr. Each keeps only the
                // EXPORT_DATA text, with "&#13;" turned into a carriage return.
                default:
                    response.Data = XmlUtil.GetFirstOrDefaultNodeValue(xml, "EXPORT_DATA", String.Empty);
                    response.Data = response.Data.Replace("&#13;", "\r");

                    // ESR data first turns every CR and LF into "^" and then turns "^^" and each
                    // remaining "^" into CRLF. So "a\r\nb\rc" becomes "a^^b^c" and then
                    // "a\r\nb\r\nc". A pair of bare line feeds also becomes a single CRLF.
                    if (sessionType == SessionTypeDTO.InEsr)
                    {
                        response.Data = response.Data.Replace('\r', '^');
                        response.Data = response.Data.Replace('\n', '^');
                        response.Data = response.Data.Replace("^^", "\r\n");
                        response.Data = response.Data.Replace("^", "\r\n");
                    }
                    break;
            }

            // Prüfen ob :25:/ gesetzt ist.
            //  :25:<ACCOUNT_NUMBER>/
            if (sessionType == SessionTypeDTO.InMt940)
            {
                // Example with BankId 8334 and data ":25:123456\r\n:28C:1/1". The first :25: is at
                // 0, the slash is at 18 and CR is at 10. Because the slash lies past the end of
                // that line, the tag becomes ":25:8334/123456".
                if (_ebankingParams.BankId == 8334 || _ebankingParams.BankId == 769)
                {
                    // Erstes :25: im String suchen
                    int mt940Pos25 = response.Data.IndexOf(":25:", StringComparison.OrdinalIgnoreCase);
                    if (mt940Pos25 >= 0)
                    {
                        // Suchen nach einem "/"
                        int mt940PosSlash = response.Data.IndexOf("/", mt940Pos25, StringComparison.OrdinalIgnoreCase);
                        // Sonst nach CR oder LF suchen
                        int mt940PosCR = response.Data.IndexOf('\r', mt940Pos25);
                        int mt940PosLF = response.Data.IndexOf('\n', mt940Pos25);
                        // When a slash exists, CR and LF are merged into the position of the
                        // earliest line break after :25:. If only one kind of break occurs, its
                        // position is used for both.
                        if (mt940PosSlash >= 0)
                        {
                            if (mt940PosCR < 0)
                            {
                                mt940PosCR = mt940PosLF;
                            }
                            if (mt940PosLF < 0)
                            {
                                mt940PosLF = mt940PosCR;
                            }
                            if (mt940PosCR > mt940PosLF)
                            {
                                mt940PosCR = mt940PosLF;
                            }
                        }
                        // The tag is rewritten when there is no slash at all, or when the first
                        // slash lies beyond the first line break. If a slash exists but no line
                        // break follows, nothing is changed.
                        if (mt940PosSlash < 0 || mt940PosCR >= 0 && mt940PosSlash > mt940PosCR)
                        {
                            string mt940Search25 = String.Format(":25:{0}/", _ebankingParams.BankId);
                            // Every ":25:" in the data is rewritten, not only the first one
                            // checked above.
                            response.Data = response.Data.Replace(":25:", "§§§§");
                            response.Data = response.Data.Replace("§§§§", mt940Search25);
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Returns the raw reply text for GetDownloadResponse. A null reply from the HTTP helper
        /// becomes an empty string rather than an exception.
        /// </summary>
        protected async Task<string> HttpGetDownloadTask(string logGuid, SessionTypeDTO sessionType, bool useDownloadParameters, DownloadParameter downloadParameters)
        {
            string responseMessage = String.Empty;
            string query = GetQueryString(logGuid, sessionType, useDownloadParameters, downloadParameters);
            string url = String.Empty;
            switch (_ebankingParams.ServerType)
            {
                // ServerType 3 puts the query straight after the Url, which ends with the path
                // separator. ServerType 4 inserts ClientPath and sends the category list
                // request to /extras/. Any other ServerType leaves url empty.
                case 3:
                    url = String.Format(@"https://{0}root/datatransfer/{1}", _ebankingParams.Url, query);
                    break;
                case 4:
                    string remoteFileFormat = (sessionType == SessionTypeDTO.InBankdocCat) ? @"https://{0}{1}/root/extras/{2}" : @"https://{0}{1}/root/datatransfer/{2}";
                    url = String.Format(remoteFileFormat, _ebankingParams.Fqdn, _ebankingParams.ClientPath, query);
                    break;
            }

            // Proxy credentials are created only when a proxy user is configured;
            // HttpProxyPassword is ignored otherwise.
            ICredentials proxyCredentials = null;
            if (!String.IsNullOrEmpty(_ebankingParams.HttpProxyUser))
            {
                proxyCredentials = new NetworkCredential(_ebankingParams.HttpProxyUser, _ebankingParams.HttpProxyPassword);
            }
            // The same Latin-1 encoding is used for the request and the reply, so the XML text is
            // decoded as ISO-8859-1.
            Encoding encoding = Encoding.GetEncoding("ISO-8859-1");

            // All parameters go in the query string: the POST has an empty body, an empty content
            // type and a null timeout. The helper's own default timeout therefore applies.
            int? requestTimeout = null;
            string userAgent = _ebankingParams.UserAgent ?? String.Empty;
            string contentType = String.Empty;

            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\" UserAgent = \"{3}\" RequestMessage = \"{4}\"", logGuid, _ebankingParams.HttpProxy, _ebankingParams.HttpProxyUser, _ebankingParams.UserAgent ?? string.Empty, url);

            XHttpWebResponse response = await SpecificPlatform.HttpWebRequest.Post(new XHttpWebRequestPar 
            {
                Method = HttpMethod.POST,
                Url = url, 
                ProxyUrl = _ebankingParams.HttpProxy, 
                ProxyCredentials = proxyCredentials,
                Timeout = requestTimeout, 
                UserAgent = userAgent,
                ContentType = contentType, 
                Message = string.Empty,
                RequestEncoding = encoding, 
                ResponseEncoding = encoding
            });

            responseMessage = response != null ? response.XmlData : String.Empty;
            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, responseMessage);
            return responseMessage;
        }

        /// <summary>
        /// Maps each session type to the endpoint and parameters of the download page, always
        /// asking for XML output with "all" accounts. Session types without a mapping, including
        /// three listed explicitly, throw. DownloadTask turns that exception into ResultCode -1.
        /// </summary>
        protected string GetQueryString(string logGuid, SessionTypeDTO sessionType, bool useDownloadParameters, DownloadParameter downloadParameters)
        {
            string queryString = String.Empty;
            switch (sessionType)
            {
                case SessionTypeDTO.InMt940:
                    string mt940DataType = "newMT940";
                    if (useDownloadParameters)
                    {
                        // Here downloadParameters is read without a null check, so it must be set
                        // whenever useDownloadParameters is true. Any TypeValue other than "old"
                        // or "all" keeps newMT940.
                        if (downloadParameters.TypeValue == "old")
                        {
                            mt940DataType = "oldMT940";
                        }
                        else if (downloadParameters.TypeValue == "all")
                        {
                            mt940DataType = "allMT940";
                        }
                        if (downloadParameters.UseStartEndDate)
                        {
                            // The dates are appended to the data type value itself, so the query
                            // becomes "MT940DataType=newMT940&StartDate=X&EndDate=Y&Download=...".
                            string timeCondition = String.Format("&StartDate={0}&EndDate={1}", downloadParameters.StartDate, downloadParameters.EndDate);
                            mt940DataType += timeCondition;
                        }
                    }

                    queryString = String.Format("mt940download?MT940AccountNumber=all&MT940DataType={0}&Download=Abholen&output=xml", mt940DataType);
                    break;

                case SessionTypeDTO.InEsr: 
                    // ESR ignores useDownloadParameters and checks downloadParameters for null
                    // instead. A non-empty TypeValue is passed through verbatim.
                    string esrDataType = String.IsNullOrEmpty(downloadParameters?.TypeValue) ? "newESR" : downloadParameters.TypeValue;
                    queryString = String.Format("esrdownload?ESRAccountNumber=all&ESRDataType={0}&Download=Abholen&output=xml", esrDataType);
                    // Dates are added only when a TypeValue was given. Each date is added on its
                    // own if it is non-empty.
                    if (!String.IsNullOrEmpty(downloadParameters?.TypeValue))
                    {
                        if (!String.IsNullOrEmpty(downloadParameters.StartDate))
                        {
                            queryString += String.Format("&StartDate={0}", downloadParameters.StartDate);
                        }
                        if (!String.IsNullOrEmpty(downloadParameters.EndDate))
                        {
                            queryString += String.Format("&EndDate={0}", downloadParameters.EndDate);
                        }
                    }
		            break;

                case SessionTypeDTO.InMt571:
                    queryString = "mt571download?CustodyAccountNumber=all&Download=Abholen&output=xml";
                    break;

                case SessionTypeDTO.InIpi:
                    queryString = "ipidownload?IPIAccountNumber=all&IPIDataType=newIPI&Download=Abholen&output=xml";
                    break;

                case SessionTypeDTO.InMt942Intra: // Partial only.
                case SessionTypeDTO.InDtaPtk: // Partial only.
                case SessionTypeDTO.InIpILsvXml: // Not running.
                    throw new Exception(String.Format("LogGuid = \"{0}\" SessionTypeDTO = \"{1}\" Message = \"Unknown Downloadtype\"", logGuid, sessionType));

                case SessionTypeDTO.InMt515:
                case SessionTypeDTO.InMt535:
                case SessionTypeDTO.InMt536:
                case SessionTypeDTO.InMt566:
                case SessionTypeDTO.InMt320:
                case SessionTypeDTO.InMt330:
                case SessionTypeDTO.InMt350:
                case SessionTypeDTO.InMt590:
                case SessionTypeDTO.InMt900:
                case SessionTypeDTO.InMt910:
                case SessionTypeDTO.InMt300:

                    String reportType;
                    String sellazaReportTypeString;
                    // Only reportType is used for the query; the spaced name matters only when the
                    // reply is parsed.
                    this.GetReportType(sessionType, out reportType, out sellazaReportTypeString);

                    queryString = String.Format("mt5xxdownload?ReportType={0}&DownloadAccount=all&DataSelectionType=newMT5XX&Download=Abholen&output=xml", reportType);
                    break;

                case SessionTypeDTO.InLsvPlusEsr: 
                    queryString = "lsvdownload?LSVAccountNumber=all&LSVDataType=newLSV&Download=Abholen&LSVFormat=6&output=xml";
                    break;

                case SessionTypeDTO.InBankdocCat:
                    queryString = "bankdoccategorylist";
                    break;

                case SessionTypeDTO.InMsgs:
                case SessionTypeDTO.InMailMsgs:
                    // MsgStatus is lowercased and must be set, because ToLower is called on it
                    // directly.
                    string msgTypeArgument = String.Format("&MsgStatus={0}", _ebankingParams.EDocRequestMsgStatus.ToLower());
                    string timeArgument = String.Empty;
                    // The date range is sent only when both dates are configured; one date alone
                    // is dropped.
                    if (!String.IsNullOrEmpty(_ebankingParams.EDocRequestEndDate) && !String.IsNullOrEmpty(_ebankingParams.EDocRequestStartDate))
                    {
                        timeArgument = String.Format("&StartDate={0}&EndDate={1}", _ebankingParams.EDocRequestStartDate, _ebankingParams.EDocRequestEndDate);
                    }
                    // MsgType is "B" for InMsgs and "M" for InMailMsgs. For example:
                    // "messagedownload?MsgType=B&MsgStatus=new&Download=Abholen&output=xml".
                    queryString = String.Format("messagedownload?MsgType={0}{1}&Download=Abholen{2}&output=xml", (sessionType == SessionTypeDTO.InMsgs) ? "B" : "M", msgTypeArgument, timeArgument);
                    break;

                default:
                    throw new Exception(String.Format("LogGuid = \"{0}\" SessionTypeDTO = \"{1}\" Message = \"Unknown Downloadtype\"", logGuid, sessionType));
            }
            return queryString;
        }

        /// <summary>
        /// Gives the compact name used in the download query ("MT535") and the spaced name found in
        /// the reply's REPORT_TYPE tag ("MT 535"). Types that are not securities reports get two
        /// empty strings.
        /// </summary>
        protected void GetReportType(SessionTypeDTO sessionType, out String reportType, out String sellazaReportTypeString)
        {
            switch (sessionType)
            {
                case SessionTypeDTO.InMt515:
                    reportType = "MT515";
                    sellazaReportTypeString = "MT 515";
                    return;

                case SessionTypeDTO.InMt535:
                    reportType = "MT535";
                    sellazaReportTypeString = "MT 535";
                    return;

                case SessionTypeDTO.InMt536:
                    reportType = "MT536";
                    sellazaReportTypeString = "MT 536";
                    return;

                case SessionTypeDTO.InMt566:
                    reportType = "MT566";
                    sellazaReportTypeString = "MT 566";
                    return;

                case SessionTypeDTO.InMt320:
                    reportType = "MT320";
                    sellazaReportTypeString = "MT 320";
                    return;

                case SessionTypeDTO.InMt330:
                    reportType = "MT330";
                    sellazaReportTypeString = "MT 330";
                    return;

                case SessionTypeDTO.InMt350:
                    reportType = "MT350";
                    sellazaReportTypeString = "MT 350";
                    return;

                case SessionTypeDTO.InMt590:
                    reportType = "MT590";
                    sellazaReportTypeString = "MT 590";
                    return;

                case SessionTypeDTO.InMt900:
                    reportType = "MT900";
                    sellazaReportTypeString = "MT 900";
                    return;

                case SessionTypeDTO.InMt910:
                    reportType = "MT910";
                    sellazaReportTypeString = "MT 910";
                    return;

                case SessionTypeDTO.InMt300:
                    reportType = "MT300";
                    sellazaReportTypeString = "MT 300";
                    return;

                default:
                    reportType = String.Empty;
                    sellazaReportTypeString = String.Empty;
                    return;
            }
        }
        #endregion Private

        #region Members

        /// <summary>
        /// Built in the constructor from the same platform, intra service and logger; the download
        /// path shown here does not call it.
        /// </summary>
        protected FileManager FileManager;
        /// <summary>
        /// Provides the HttpWebRequest helper through which HttpGetDownloadTask sends its POST.
        /// </summary>
        protected readonly IHelperManager SpecificPlatform;

        private IFtxLogManager _ftxLogger;
        /// <summary>
        /// Supplies the server type, host parts, proxy, user agent, bank id and message request
        /// settings. This class only reads it.
        /// </summary>
        private SellazaEbankingParams _ebankingParams;
        private LogType _logType;

        #endregion Members
    }
}
