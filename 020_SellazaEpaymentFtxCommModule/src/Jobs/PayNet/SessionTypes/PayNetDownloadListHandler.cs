/*
 * Downloads a PayNet shipment list page by page and stores it as an XML file on a batch log item.
 * ExecuteTask calls GetList and turns its outcome into a task status. A cancel terminates the
 * task, a nonzero result code marks it as an error, and a success serializes the collected
 * shipments and attaches them through the FileManager. GetList requests 100 entries at a time,
 * filtered by the optional times and fetch mode in the item's PayNetData parameter. After two
 * fault codes it retries the same page, clearing the authorization and contract state it shares
 * with the base class.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.PayNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.CommModule.PayNetClient;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using FaultMsg = Sellaza.Epayment.Ftx.CommModule.PayNetClient.FaultMsg;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.PayNet.SessionTypes
{
    public class PayNetDownloadListHandler : BaseHandler, ISessionHandler
    {

        private readonly IHelperManager _specificPlatform;
        private readonly IFtxIntraService _ftxIntraService;
        private readonly SessionTypeDTO _type;
        private readonly string _languageCode;
        private readonly DialogManager _dialogManager;

        private FileManager _fileManager;

        public PayNetDownloadListHandler(IHelperManager specificPlatform, IFtxIntraService ftxIntraService,
            IFtxLogManager ftxLogger, LogType logType, PayNetParams sellazaParams, SessionTypeDTO type,
            PayNetContractDTO payNetContractDto, string languageCode, DialogManager dialogManager,
            BatchLogDTO batchLogDto) : base(payNetContractDto, batchLogDto, dialogManager,
             logType, sellazaParams, ftxLogger)
        {
            _specificPlatform = specificPlatform;
            _ftxIntraService = ftxIntraService;
            _type = type;
            _languageCode = languageCode;
            // The FileManager is built once per handler and used only after a successful fetch.
            _fileManager = new FileManager(_specificPlatform, ftxIntraService, ftxLogger, logType);
        }

        #region Public Method

        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            // Status starts as IspContinue, and only the success branch leaves it unchanged.
            ExeResult exeResult = new ExeResult() { Result = { ResultCode = 0 }, Status = ExeStatus.IspContinue };
            var getList = await GetList(logGuid, batchLogItem);
            exeResult.Result = getList.Result;

            // Cancellation is checked first, so a cancelled fetch ends as IspTerminate whatever
            // its result code says.
            if (getList.IsCanceled)
            {
                exeResult.Status = ExeStatus.IspTerminate;
            }
            else if (getList.Result.ResultCode != 0)
            {
                // A failed fetch saves no list and, as in the bill upload, marks the task as Error.
                exeResult.Status = ExeStatus.IspError;
            }
            else
            {
                // The collected shipment list is saved as XML on the batch log item.
                string data = XmlUtil.Serialize(getList.Data);
                // The file is attached only after GetList has finished with result code 0, so it
                // holds every page that was collected.
                await _fileManager.AddFile2BatchLogItem(batchLogItem, contractDetail, "SwoxShipList.PayNet.dat", data, "xml");
            }
            return exeResult;
        }

        public bool SetSessionInactive { get; private set; }
        #endregion

        #region Private Method

        private async Task<CommResponse<List<ShipmentListMsgReplyShipment>>> GetList(string logGuid, BatchLogItemDTO batchLogItem)
        {
            getShipmentListResponse response;
            var commResponse = new CommResponse<List<ShipmentListMsgReplyShipment>>();
            // Result and Data start out non-null, so every return path, including cancel, hands
            // back a usable result code and list.
            commResponse.Result = new Result { ResultCode = 0 };
            commResponse.Data = new List<ShipmentListMsgReplyShipment>();

            // For example, a first page that reports 100 entries moves fromEntry to 101. A second
            // page that reports 37 is below maxEntries and ends the loop with all 137 shipments
            // kept.
            uint fromEntry = 1, maxEntries = 100;
            var tryTimes = 0;
            string message = null;

            while (true)
            {
                try
                {
                    // GetAuthorization receives the retry count and the last fault message. When
                    // it returns null, the fetch counts as cancelled and no further request is
                    // sent.
                    Authorization auth = await GetAuthorization(logGuid, tryTimes, message);

                    if (auth == null)
                    {
                        commResponse.IsCanceled = true;
                        return commResponse;
                    }

                    // The parameters are read again on every pass. A retry after a fault therefore
                    // builds the same request for the same fromEntry.
                    var fetchMode = XmlUtil.GetAttributeValue(batchLogItem.Parameter, "PayNetData", "FetchMode");
                    var fromTimeString = XmlUtil.GetAttributeValue(batchLogItem.Parameter, "PayNetData", "StartTime");
                    var toTimeString = XmlUtil.GetAttributeValue(batchLogItem.Parameter, "PayNetData", "EndTime");
                    var list = new ShipmentListMsg() { Authorization = auth, fromEntry = fromEntry, maxEntries = maxEntries };

                    if (!string.IsNullOrWhiteSpace(fromTimeString))
                    {
                        // The times must match yyyyMMddHHmmss exactly, for example 20240101000000.
                        // A malformed value makes ParseExact throw FormatException, which the
                        // fault catch below does not handle.
                        list.FromDate = DateTime.ParseExact(fromTimeString, "yyyyMMddHHmmss", null);
                        list.FromDateSpecified = true;
                    }
                    if (!string.IsNullOrWhiteSpace(toTimeString))
                    {
                        list.ToDate = DateTime.ParseExact(toTimeString, "yyyyMMddHHmmss", null);
                        list.ToDateSpecified = true;
                    }

                    if (!string.IsNullOrWhiteSpace(fetchMode))
                    {
                        // The fetch mode is compared case-insensitively. An unknown mode falls to
                        // the default branch, which sets no ShipmentStates.
                        switch (fetchMode.ToUpper())
                        {
                            case "ALL":
                                list.ShipmentStates = new[] { ShipmentState.ReadyForSending, ShipmentState.Submitted, ShipmentState.ArrivedAtDestination };
                                break;
                            case "FETCHED":
                                list.ShipmentStates = new[] { ShipmentState.ArrivedAtDestination };
                                break;
                            case "TOFETCH":
                                list.ShipmentStates = new[] { ShipmentState.Submitted };
                                break;
                            case "NOTFETCHED":
                                list.ShipmentStates = new[] { ShipmentState.ReadyForSending, ShipmentState.Submitted };
                                break;
                            default:
                                break;
                        }
                    }
                    response =
    await _client.getShipmentListAsync(list);

                    // When the contract has a non-blank password, the password from the current
                    // authorization is copied onto it and the contract is saved. This runs after
                    // each successful page request.
                    if (!string.IsNullOrWhiteSpace(_payNetContractDto.Password))
                    {
                        _payNetContractDto.Password = _authorization.Password;
                        await
                    _ftxLogger.DebugTask(_logType,
                        "LogGuid = \"{0}\"  Call FtxIntraService.SaveContractExt", logGuid);
                        await _ftxIntraService.SaveContract(_payNetContractDto);
                    }
                }


                #region Exception Catch
                catch (FaultException<FaultMsg> e)
                {
                    int errorCode;
                    // A fault whose ErrorCode is not an integer ends the fetch with result code 9
                    // and discards any pages already collected.
                    if (!int.TryParse(e.Detail.ErrorCode, out errorCode))
                    {
                        commResponse.Result.ResultCode = 9;
                        commResponse.Result.ResultDescription = "<ErrorCode> Not an integer.";
                        commResponse.Data.Clear();
                        return commResponse;
                    }
                    switch (errorCode)
                    {
                        case 2150:
                            // tryTimes counts up from 0, and this fault returns once the count has
                            // reached 5. The request is therefore sent at most six times before
                            // code 2150 is reported.
                            if (tryTimes >= 5)
                            {
                                commResponse.Result.ResultCode = errorCode;
                                commResponse.Result.ResultDescription = e.Detail.ErrorMessage;
                                commResponse.Data.Clear();
                                return commResponse;
                            }
                            tryTimes++;
                            // Clearing the authorization and passing the fault message on lets
                            // GetAuthorization build a fresh one on the next pass.
                            _authorization = null;
                            message = e.Detail.ErrorMessage;
                            break;
                        case 2300:


                            // Unlike 2150, this fault has no retry limit here. It also clears the
                            // contract number before retrying.
                            tryTimes++;
                            _authorization = null;
                            message = e.Detail.ErrorMessage;

                            _payNetContractDto.Contract.Number = null;
                            break;
                        default:
                            // Any other fault code becomes the result code, together with the
                            // bank's message, and the shipments collected so far are dropped.
                            commResponse.Result.ResultCode = errorCode;
                            commResponse.Result.ResultDescription = e.Detail.ErrorMessage;
                            commResponse.Data.Clear();
                            return commResponse;
                    }
                    // The loop restarts without reaching the paging code below, so fromEntry stays
                    // the same and the failed page is requested again.
                    continue;
                }
                #endregion

                // Shipments are added only when entriesFound is positive, so an empty page adds
                // nothing.
                if (response.ShipmentListMsgReply.entriesFound > 0)
                {
                    commResponse.Data.AddRange(response.ShipmentListMsgReply.Shipment);
                }

                // When a page is full (entriesFound equals maxEntries), another request follows.
                // If the list happens to end exactly on a page boundary, that extra request
                // returns fewer entries and stops the loop.
                if (response.ShipmentListMsgReply.entriesFound < maxEntries)
                    return commResponse;

                fromEntry += maxEntries;
                response = null;
            }
        }
        #endregion
    }
}
