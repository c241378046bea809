/*
 * Runs the upload step of a PayNet session. ExecuteTask fetches the batch item's file from the
 * intra service, preferring the XML copy and falling back to the PDF one, then hands it to
 * DoUpload. DoUpload loops: it obtains an authorization and sends the file with takeShipmentAsync,
 * retries after certificate or contract-number faults, and stops on success, cancellation or any
 * other fault. ExecuteTask then turns the CommResponse into an ExeResult whose status tells the
 * caller to continue, terminate or treat the step as an error. The client, cached authorization,
 * contract and parameters are inherited fields that the retry logic changes.
 */
using System;
using System.Security;
using System.ServiceModel;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.PayNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.PayNetClient;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.PayNet.SessionTypes
{
    /// <summary>
    /// Upload
    /// </summary>
    public class PayNetUpladHandler : BaseHandler,ISessionHandler
    {
        private IHelperManager _specificPlatform;
        private IFtxIntraService _ftxIntraService;
        private SessionTypeDTO _type;
        private String _languageCode;
        private FileManager _fileManager;

        /// <summary>
        /// .ctor.
        /// </summary>
        public PayNetUpladHandler(IHelperManager specificPlatform,
            IFtxIntraService ftxIntraService,
            IFtxLogManager ftxLogger,
            LogType logType,
            PayNetParams sellazaParams,
            SessionTypeDTO type,
            PayNetContractDTO payNetContractDto,
            String languageCode,
            DialogManager dialogManager,
            BatchLogDTO batchLogDto)
            : base(payNetContractDto, batchLogDto, dialogManager, logType, sellazaParams, ftxLogger)
        {
            _specificPlatform = specificPlatform;
            _ftxIntraService = ftxIntraService;
            _type = type;
            _languageCode = languageCode;
            // The file manager shares this handler's platform helper, intra service, logger and
            // log type.
            _fileManager = new FileManager(_specificPlatform, ftxIntraService, ftxLogger, logType);
        }

        /// <summary>
        /// ExecuteTask.
        /// </summary>
        /// <param name="logGuid">Log Guid</param>
        /// <param name="batchLogItem"> </param>
        /// <param name="contractDetail">Contract, where <code>Lica</code> must be used for logging instead of <code>PlatniciId</code>, the second does not fit into log field in DB.</param>
        /// <returns></returns>
        public async Task<ExeResult> ExecuteTask(String logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            var res = new ExeResult();

            var payFile = await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem, FileExtension.XML);
            // The PDF is requested only when no XML file comes back.
            var uploadFile = payFile ?? await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem, FileExtension.PDF);

            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Do upload\"", logGuid);
            // Preset to continue. A cancelled upload returns with this result code but with a
            // terminate status.
            res.Result.ResultCode = (int)ExeStatus.IspContinue;
            res.Status = ExeStatus.IspContinue;

            var response = await DoUpload(logGuid, uploadFile); 
            if (response.IsCanceled)
            {
                res.Status = ExeStatus.IspTerminate;
                return res;
            }

            if (response.Result.ResultCode == (int)ExeStatus.IspContinue)
            {
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Upload is successful - out of the loop\"", logGuid);
            }

            res.Result.ResultCode = response.Result.ResultCode;
            res.Result.ResultDescription = response.Result.ResultDescription;
            // Any code other than IspContinue becomes IspError, whether it is 9 for an unparsable
            // fault code or the fault's own code.
            res.Status = response.Result.ResultCode != (int)ExeStatus.IspContinue ? ExeStatus.IspError : ExeStatus.IspContinue;

            return res;
        }

        async Task<CommResponse> DoUpload(string logGuid, FileInfoExt fileInfoExt)
        {
            CommResponse response = new CommResponse();
            // Starts as success, and only the fault handler overwrites the code.
            response.Result = new Result { ResultCode = (int)ExeStatus.IspContinue };

            // loopCnt counts retries and is passed to GetAuthorization together with the last
            // fault message.
            int loopCnt = 0;
            string lstErrorMessage = null;

            while (true)
            {
                try
                {
                    // A null authorization ends the loop with IsCanceled set, which ends the
                    // session.
                    var authorization = await GetAuthorization(logGuid, loopCnt, lstErrorMessage);

                    if (authorization == null)
                    {
                        response.IsCanceled = true;
                        break;
                    }

                    var shipmentDeliveryMsg = new ShipmentDeliveryMsg
                    {
                        Authorization = authorization,
                        Content = new Content { Value = fileInfoExt.ContentBytes }
                    };

                    // Reaching the next line means the call completed without a fault.
                    await _client.takeShipmentAsync(shipmentDeliveryMsg);

                    // Runs only after a fault-free upload and is followed by break, so the
                    // contract is saved at most once per call.
                    if (!String.IsNullOrWhiteSpace(_payNetContractDto.Password)) // If password converted.
                    {                        
                        _payNetContractDto.Password = _sellazaParams.Password; // _sellazaParams.Password is updated, but _payNetContractDto.Password does not.
                        await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\"  Call FtxIntraService.SaveContractExt", logGuid);
                        await _ftxIntraService.SaveContract(_payNetContractDto);
                    }
                    break;
                }
                catch (FaultException<FaultMsg> ffm)
                {
                    int errCode;
                    if (!Int32.TryParse(ffm.Detail.ErrorCode, out errCode))
                    {
                        // A non-numeric fault code stops the loop with result code 9 instead of
                        // retrying.
                        response.Result.ResultCode = 9;
                        response.Result.ResultDescription = "<ErrorCode> Not an integer.";
                        break;
                    }

                    // Code 2150 is retried while loopCnt is below 5. With repeated 2150 faults,
                    // attempts 1 to 5 retry, and the sixth stops the loop and reports 2150.
                    if (errCode == 2150 && loopCnt < 5) // Invalid certificate
                    {
                        loopCnt++;
                        // Clearing the cached authorization causes the next GetAuthorization call
                        // to ask for authorization again.
                        _authorization = null;
                        lstErrorMessage = ffm.Detail.ErrorMessage;
                    }
                    else if (errCode == 2300) // Wrong contractNumber
                    {
                        // 2300 does not check loopCnt but does increment it, so it uses up the
                        // retries left for 2150. It also clears the stored contract number before
                        // retrying.
                        loopCnt++;
                        _authorization = null;
                        lstErrorMessage = ffm.Detail.ErrorMessage;
                        _payNetContractDto.Contract.Number = null;
                    } 
                    else
                    {
                        // Any other fault ends the loop with the bank's code and message as the
                        // result.
                        response.Result.ResultCode = errCode;
                        response.Result.ResultDescription = ffm.Detail.ErrorMessage;
                        break;
                    }
                }
            }
            return response;
        }

        public bool SetSessionInactive { get; private set; }
    }
}
