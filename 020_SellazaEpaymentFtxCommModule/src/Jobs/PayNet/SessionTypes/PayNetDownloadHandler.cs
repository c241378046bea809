/*
 * Downloads one PayNet shipment for a batch log item and stores it as a received file. ExecuteTask
 * reads the shipment ID from the item's XML parameter and then runs three service steps in order:
 * GetShipmentData pages through the shipment list to find that ID's metadata, GetBill fetches its
 * content bytes, and, once the bytes are written to a new local file and confirmed,
 * ConfirmResponse reports the receipt to the service. All three steps use the same loop: get an
 * authorization, call the client, write the authorization password back into the contract when one
 * is set, and retry after fault codes 2150 and 2300 by clearing the cached authorization. A null
 * authorization counts as cancellation and ends the task with IspTerminate.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.PayNetClient;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.PayNet;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.PayNet.SessionTypes
{
    public class PayNetDownloadHandler : BaseHandler, ISessionHandler
    {
        readonly IHelperManager _specificPlatform;
        readonly IFtxIntraService _ftxIntraService;
        readonly LogType _logType;
        readonly SessionTypeDTO _type;
        readonly string _languageCode;
        readonly DialogManager _dialogManager;

        /// <summary>
        /// Writes the downloaded bytes to local storage and confirms the stored file; built once in
        /// the constructor and reused on every ExecuteTask call.
        /// </summary>
        FileManager _fileManager;

        /// <summary>
        /// Most arguments go to the base constructor; the file manager is built from the same
        /// platform helper, intra service, logger and log type.
        /// </summary>
        public PayNetDownloadHandler(IHelperManager specificPlatform, IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, LogType logType, PayNetParams sellazaParams, SessionTypeDTO type, PayNetContractDTO payNetContractDto, string languageCode, DialogManager dialogManager, BatchLogDTO batchLogDto) : base(payNetContractDto, batchLogDto, dialogManager, logType, sellazaParams, ftxLogger)
        {
            _specificPlatform = specificPlatform;
            _ftxIntraService = ftxIntraService;
            _logType = logType;
            _type = type;
            _languageCode = languageCode;
            _fileManager = new FileManager(_specificPlatform, ftxIntraService, ftxLogger, logType);
        }

        /// <summary>
        /// Starts from Success with IspContinue and only overwrites that state. Status turns to
        /// IspTerminate on any cancelled step, and the result code comes from whichever step ended
        /// the run.
        /// </summary>
        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            var exeResult = new ExeResult();
            exeResult.Result.ResultCode = (int)CommResponseCode.Success;
            exeResult.Status = ExeStatus.IspContinue;

            // If the attribute is absent, null is passed on as the shipment ID.
            var shipmentId = XmlUtil.GetAttributeValue(batchLogItem.Parameter, "PayNetData", "SassionId", null);

            var shipmentData = await GetShipmentData(logGuid, batchLogItem, shipmentId);
            if (shipmentData.IsCanceled)
            {
                exeResult.Status = ExeStatus.IspTerminate;
                return exeResult;
            }
            if (shipmentData.Result.ResultCode != (int)CommResponseCode.Success)
            {
                exeResult.Result.ResultCode = shipmentData.Result.ResultCode;
                exeResult.Result.ResultDescription = shipmentData.Result.ResultDescription;
                return exeResult;
            }
            // A shipment missing from every list page is not an error: the item ends with Success
            // and a descriptive message, and no file is created.
            if (shipmentData.Data == null)
            {
                exeResult.Result.ResultCode = (int)CommResponseCode.Success;
                exeResult.Result.ResultDescription = string.Format("No data found for shipment ID {0}", shipmentId);
                return exeResult;
            }

            // Content is fetched only after the shipment was found in the list, because the file
            // name and extension come from that list entry.
            var shipmentBill = await GetBill(logGuid, batchLogItem, shipmentId);
            if (shipmentBill.IsCanceled)
            {
                exeResult.Status = ExeStatus.IspTerminate;
                return exeResult;
            }
            if (shipmentBill.Result.ResultCode == (int)CommResponseCode.Success)
            {
                // The file name joins the document name and extension, e.g. Name "stmt" and
                // Extension "xml" give "stmt.xml".
                var name = $"{shipmentData.Data.DocumentIdentifier.Name}.{shipmentData.Data.DocumentIdentifier.Extension}";
                CommModuleFileInfo commModuleFileInfo = new CommModuleFileInfo();

                // The empty file record is created under the contract and batch log item, and its
                // ID is then resolved to the local path the bytes are written to.
                commModuleFileInfo.FileId = await _ftxIntraService.CreateEmptyFile(
                    contractDetail.Id,
                    batchLogItem.Id,
                    name,
                    "recData", name,
                    "recData",
                    shipmentData.Data.DocumentIdentifier.Extension);
                commModuleFileInfo.FullFilePath = await _ftxIntraService.GetFilePath(commModuleFileInfo.FileId);

                var ms = new MemoryStream(shipmentBill.Data);

                await _fileManager.CopyStreamToLocalStorage(ms, commModuleFileInfo.FullFilePath, true);

                // The local file is confirmed before the service is told of the receipt; if this
                // fails, the method returns and ConfirmResponse is never called.
                var result = await _fileManager.ConfirmReceivedFile(logGuid, commModuleFileInfo);
                exeResult.Result.ResultCode = result.ResultCode;
                exeResult.Result.ResultDescription = result.ResultDescription;
                if (result.ResultCode != (int)CommResponseCode.Success)
                    return exeResult;

                // The last step's code and description replace the file confirmation result, so a
                // fault here is what the caller sees.
                var resultCommResponse = await ConfirmResponse(logGuid, batchLogItem, shipmentId);
                if (resultCommResponse.IsCanceled)
                {
                    exeResult.Status = ExeStatus.IspTerminate;
                    return exeResult;
                }
                exeResult.Result.ResultCode = resultCommResponse.Result.ResultCode;
                exeResult.Result.ResultDescription = resultCommResponse.Result.ResultDescription;
            }
            else
            {
                // When the content could not be fetched, no file record is created and the fault
                // code is passed through.
                exeResult.Result.ResultCode = shipmentBill.Result.ResultCode;
                exeResult.Result.ResultDescription = shipmentBill.Result.ResultDescription;
            }

            return exeResult;
        }

        /// <summary>
        /// Reports the shipment as received to the service. The result stays Success unless a fault
        /// code is returned, and IsCanceled is set when no authorization is obtained.
        /// </summary>
        private async Task<CommResponse> ConfirmResponse(string logGuid, BatchLogItemDTO batchLogItem, string shipmentId)
        {
            var result = new CommResponse();
            result.Result = new Result() { ResultCode = (int)CommResponseCode.Success };

            // retry and errorMessage are handed to GetAuthorization on each pass, so the next
            // attempt knows how many tries came before and why the last one failed.
            var retry = 0;
            string errorMessage = null;
            while (true)
                try
                {
                    var authorization = await GetAuthorization(logGuid, retry, errorMessage);
                    if (authorization == null)
                    {
                        result.IsCanceled = true;
                        return result;
                    }
                    var confirmShipmentReceiptMsg = new ShipmentConfirmationMsg()
                    {
                        Authorization = authorization,
                        ShipmentID = shipmentId
                    };
                    await _client.confirmShipmentReceiptAsync(confirmShipmentReceiptMsg);

                    // After a successful call, when the contract holds a password, the password of
                    // the current authorization is copied into the contract and the contract is
                    // saved.
                    if (!string.IsNullOrWhiteSpace(_payNetContractDto.Password))
                    {
                        _payNetContractDto.Password = _authorization.Password;
                        await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\"  Call FtxIntraService.SaveContractExt", logGuid);
                        await _ftxIntraService.SaveContract(_payNetContractDto);
                    }
                    return result;
                }
                catch (FaultException<FaultMsg> e)
                {
                    int eCode;
                    // A fault whose error code is not numeric cannot be matched against the retry
                    // codes and ends the call as UnknownError.
                    if (!int.TryParse(e.Detail.ErrorCode, out eCode))
                    {
                        result.Result.ResultCode = (int)CommModule.Common.Util.CommResponseCode.UnknownError;
                        result.Result.ResultDescription = "<ErrorCode> Not an integer.";
                        return result;
                    }
                    // retry values 0 to 4 allow a new attempt, so up to five re-attempts follow; a
                    // sixth 2150 fault is returned as its code.
                    if (eCode == 2150 && retry < 5)
                    {
                        retry += 1;
                        _authorization = null;
                        errorMessage = e.Detail.ErrorMessage;
                        continue;
                    }
                    // Besides dropping the cached authorization, this clears the contract number,
                    // so the next GetAuthorization call runs without one. Its increment also
                    // counts toward the 2150 limit: after two 2300 faults, only three 2150 retries
                    // remain.
                    if (eCode == 2300)
                    {
                        retry += 1;
                        _authorization = null;
                        errorMessage = e.Detail.ErrorMessage;
                        _payNetContractDto.Contract.Number = null;
                        continue;
                    }
                    // Any other numeric fault code is returned as the result code, with the
                    // service's message.
                    result.Result.ResultCode = eCode;
                    result.Result.ResultDescription = e.Detail.ErrorMessage;
                    return result;
                }
        }

        /// <summary>
        /// Fetches the shipment's content bytes with the same authorization, password write-back
        /// and fault retry loop as ConfirmResponse. Data is left null on fault or cancellation.
        /// </summary>
        private async Task<CommResponse<byte[]>> GetBill(string logGuid, BatchLogItemDTO batchLogItem, string shipmentId)
        {
            var result = new CommResponse<byte[]>();
            result.Result = new Result() { ResultCode = (int)CommResponseCode.Success };

            var retry = 0;
            string errorMessage = null;
            while (true)
                try
                {
                    var authorization = await GetAuthorization(logGuid, retry, errorMessage);
                    if (authorization == null)
                    {
                        result.IsCanceled = true;
                        return result;
                    }
                    var shipmentBillMsg = new ShipmentContentMsg()
                    {
                        Authorization = authorization,
                        ShipmentID = shipmentId
                    };

                    var contentResponse = await _client.getShipmentContentAsync(shipmentBillMsg);

                    if (!string.IsNullOrWhiteSpace(_payNetContractDto.Password))
                    {
                        _payNetContractDto.Password = _authorization.Password;
                        await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\"  Call FtxIntraService.SaveContractExt", logGuid);
                        await _ftxIntraService.SaveContract(_payNetContractDto);
                    }
                    // The reply's content value is the raw file body that ExecuteTask wraps in a
                    // MemoryStream.
                    result.Data = contentResponse.ShipmentContentMsgReply.Content.Value;
                    return result;
                }
                catch (FaultException<FaultMsg> e)
                {
                    int eCode;
                    if (!int.TryParse(e.Detail.ErrorCode, out eCode))
                    {
                        result.Result.ResultCode = (int)CommModule.Common.Util.CommResponseCode.UnknownError;
                        result.Result.ResultDescription = "<ErrorCode> Not an integer.";
                        return result;
                    }
                    if (eCode == 2150 && retry < 5)
                    {
                        retry += 1;
                        _authorization = null;
                        errorMessage = e.Detail.ErrorMessage;
                        continue;
                    }
                    if (eCode == 2300)
                    {
                        retry += 1;
                        _authorization = null;
                        errorMessage = e.Detail.ErrorMessage;
                        _payNetContractDto.Contract.Number = null;
                        continue;
                    }
                    result.Result.ResultCode = eCode;
                    result.Result.ResultDescription = e.Detail.ErrorMessage;
                    return result;
                }
        }

        /// <summary>
        /// Searches the shipment list for the given ID, 100 entries per request. Data is set only
        /// on a match; reaching the last page without one returns Success with null Data.
        /// </summary>
        private async Task<CommResponse<ShipmentListMsgReplyShipment>> GetShipmentData(string logGuid, BatchLogItemDTO batchLogItem, string shipmentId)
        {
            var result = new CommResponse<ShipmentListMsgReplyShipment>();
            result.Result = new Result() { ResultCode = (int)CommResponseCode.Success };

            var retry = 0;
            string errorMessage = null;
            // The list is read from entry 1, and fromEntry advances only after a successful page,
            // so a retry after a fault asks for the same page again. The retry counter is not
            // reset between pages.
            var fromEntry = 1u;
            while (true)
            {
                try
                {
                    var authorization = await GetAuthorization(logGuid, retry, errorMessage);
                    if (authorization == null)
                    {
                        result.IsCanceled = true;
                        return result;
                    }
                    var downloadInboxMsg = new ShipmentListMsg()
                    {
                        Authorization = authorization,
                        fromEntry = fromEntry,
                        maxEntries = 100
                    };

                    var receiveResponse = await _client.getShipmentListAsync(downloadInboxMsg);

                    if (!string.IsNullOrWhiteSpace(_payNetContractDto.Password))
                    {
                        _payNetContractDto.Password = _authorization.Password;
                        await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\"  Call FtxIntraService.SaveContractExt", logGuid);
                        await _ftxIntraService.SaveContract(_payNetContractDto);
                    }

                    // The page is searched only when it reports entries, and the first shipment
                    // whose ID equals shipmentId is taken.
                    if (receiveResponse.ShipmentListMsgReply.entriesFound > 0)
                    {
                        var shipment = receiveResponse.ShipmentListMsgReply.Shipment.FirstOrDefault(s => s.ShipmentID == shipmentId);
                        if (shipment != null)
                        {
                            result.Data = shipment;
                            return result;
                        }
                    }
                    // A page with fewer than 100 entries is treated as the last one. For example,
                    // a first page of 100 without a match moves fromEntry to 101, and a second
                    // page reporting 37 ends the search with null Data.
                    if (receiveResponse.ShipmentListMsgReply.entriesFound < 100)
                        return result;

                    fromEntry += (uint)100;
                }
                catch (FaultException<FaultMsg> e)
                {
                    int eCode;
                    if (!int.TryParse(e.Detail.ErrorCode, out eCode))
                    {
                        result.Result.ResultCode = (int)CommModule.Common.Util.CommResponseCode.UnknownError;
                        result.Result.ResultDescription = "<ErrorCode> Not an integer.";
                        return result;
                    }
                    if (eCode == 2150 && retry < 5)
                    {
                        retry += 1;
                        _authorization = null;
                        errorMessage = e.Detail.ErrorMessage;
                        continue;
                    }
                    if (eCode == 2300)
                    {
                        retry += 1;
                        _authorization = null;
                        errorMessage = e.Detail.ErrorMessage;
                        _payNetContractDto.Contract.Number = null;
                        continue;
                    }
                    result.Result.ResultCode = eCode;
                    result.Result.ResultDescription = e.Detail.ErrorMessage;
                    return result;
                }
            }
        }

        public bool SetSessionInactive { get; private set; }
    }
}
