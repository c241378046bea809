/*
 * Builds the request strings for a Finnova download session and turns the bank's XML reply into a
 * CommResponse. The command given at construction chooses the FUNCTION for both the download and
 * the confirm requests. The same command decides whether GetDownloadResponse confirms a received
 * file before handing it back. GetQueryString adds the cut-off date and the account to the
 * request. Several non-fatal outcomes are mapped to result code 12: no new data, an empty file and
 * a missing permission.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

using ZalviRia.ServiceContracts;

using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.SessionTypes
{
    public class CAMTDownloader : Downloader
    {
        /// <summary>
        /// Stays null with the first constructor, so both GetDownloadString and GetConfirmString
        /// then yield just "FUNCTION=".
        /// </summary>
        private string _command;
        public CAMTDownloader(IHelperManager specificPlatform, IFtxIntraService ftxIntra, IFtxLogManager ftxLogger, LogType logType, FinnovaParams finnovaParams)
            : base(specificPlatform, ftxIntra, ftxLogger, logType, finnovaParams)
        {
        }

        public CAMTDownloader(IHelperManager specificPlatform, IFtxIntraService ftxIntra, IFtxLogManager ftxLogger, LogType logType, FinnovaParams finnovaParams, string command)
            : base(specificPlatform, ftxIntra, ftxLogger, logType, finnovaParams)
        {
            _command = command;
        }


        protected override string GetConfirmString()
        {
            // Only the "CAMT053GET" command has a confirm function; GetDownloadResponse confirms
            // for no other command.
            return "FUNCTION=" + (_command == "CAMT053GET" ? "CAMT053CONFIRM" : string.Empty);
        }

        protected override DownloadParameters GetDownloadParameters(BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetail)
        {
            // Only the contract number is passed on; the batch log item is not read.
            return new DownloadParameters { ContractNumber = contractDetail.Number };
        }

        protected async override Task<CommResponse> GetDownloadResponse(string logGuid, string xmlRes, SessionTypeDTO sessionType, string accountNumber)
        {
            CommResponse downloadResponse;

            string status = StringUtil.ExtractSubString(xmlRes, "<STATUS>", "</STATUS>");
            string errMsg = StringUtil.ExtractSubString(xmlRes, "<ERR_MSG>", "</ERR_MSG>");

            // STATUS is expected as one class letter followed by a number. For example, "I1002"
            // gives class 'I' and code 1002, and "E17" gives 'E' and 17; int.Parse throws if the
            // rest is not numeric.
            int resultCode = int.Parse(status.Substring(1));
            downloadResponse = new CommResponse { Result = new Result { ResultCode = resultCode, ResultDescription = errMsg } };

            if (status[0] == 'I')
            {
                // Info code 1002 becomes 12, and its description is taken from INFO_MSG instead of
                // ERR_MSG; no file is read.
                if (resultCode == 1002)
                {
                    downloadResponse.Result.ResultCode = 12;
                    downloadResponse.Result.ResultDescription = StringUtil.ExtractSubString(xmlRes, "<INFO_MSG>", "</INFO_MSG>");

                    return downloadResponse;
                }

                string downloadedFile = StringUtil.ExtractSubString(xmlRes, "<FILE>", "</FILE>");

                // An info status without a file also becomes 12 but keeps the ERR_MSG description.
                if (string.IsNullOrWhiteSpace(downloadedFile))
                {
                    downloadResponse.Result.ResultCode = 12;
                }
                else
                {
                    // Where the command has a confirm function, the file is confirmed before it is
                    // handed back, and the confirm result replaces the download result.
                    if (_command == "CAMT053GET")
                    {
                        // Confirm is waited on inside Task.Run, and the outer await ensures the
                        // result fields are overwritten before ResultCode is checked below.
                        await Task.Run(() =>
                        {
                            var confirmResponse = Confirm(logGuid).Result;
                            downloadResponse.Result.ResultCode = confirmResponse.Result.ResultCode;
                            downloadResponse.Result.ResultDescription = confirmResponse.Result.ResultDescription;
                        });
                    }

                    // The file is attached only when the result (the confirmation's, where there
                    // is one) is 0, so a file whose confirmation failed is never returned as data.
                    if (downloadResponse.Result.ResultCode == 0)
                    {
                        downloadResponse.Data = downloadedFile;
                    }

                    downloadedFile = null;
                }
            }
            else
            {
                // Only an error whose message contains "keine berechtigung", in any casing,
                // becomes 12; other error codes and other class letters keep the parsed number.
                if (status[0] == 'E')
                {
                    if (errMsg.ToLower().Contains("keine berechtigung"))
                    {
                        downloadResponse.Result.ResultCode = 12;
                    }
                }
            }

            return downloadResponse;
        }

        protected override string GetDownloadString()
        {
            return "FUNCTION=" + _command;
        }

        protected override string GetQueryString(bool useDownloadParameters, DownloadParameters downloadParameters, string accountNumber)
        {
            // BIS_DAT defaults to yesterday in local time; a non-empty StartDate replaces it and
            // is parsed with the current culture.
            DateTime fromDateTime = DateTime.Now.Add(TimeSpan.FromDays(-1));
            
            if(!string.IsNullOrEmpty(FinnovaParams.StartDate))
            {
                fromDateTime = DateTime.Parse(FinnovaParams.StartDate);
            }

            // WITH_OLD=1 is appended only when an account is given and WithOld is set. With a null
            // account the format below yields an empty "&ACCOUNT=".
            if(accountNumber != null && FinnovaParams.WithOld)
            {
                return string.Format("&BIS_DAT={0}&ACCOUNT={1}&WITH_OLD=1", fromDateTime.ToString("dd.MM.yyyy"), accountNumber);
            }
                    
            return string.Format("&BIS_DAT={0}&ACCOUNT={1}", fromDateTime.ToString("dd.MM.yyyy"), accountNumber);
        }
    }
}
