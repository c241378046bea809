/*
 * Uploads one payment file for a batch log item under one of two session types. It picks the file
 * extension and a process number from the handler's session type and downloads the file through
 * FileManager. It then calls the inherited UploadTask with no file reference and every other
 * numeric option set to zero. The upload's result code is mapped to an ExeStatus, and no response
 * file is attached to the batch log item.
 */
using System;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EFinance;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EFinance.SessionTypes
{
  public class PainUploadHandler : BaseUploadHandler, ISessionHandler
  {
    #region fields

    private readonly ZalviRia.ServiceContracts.IHelperManager _specificPlatform;
    private readonly IFtxIntraService _ftxIntraService;
    private readonly IFtxLogManager _ftxLogger;
    private readonly LogType _logType;
    private readonly SellazaParams _sellazaParams;
    private readonly SessionTypeDTO _type;
    private readonly EFinanceContractDTO _contract;
    private readonly string _sessionId;

    private FileManager _fileManager;

    #endregion

    #region constructors
    public PainUploadHandler(ZalviRia.ServiceContracts.IHelperManager specificPlatform, IFtxIntraService ftxIntraService,
      IFtxLogManager ftxLogger, LogType logType, SellazaParams sellazaParams,
      SessionTypeDTO type, EFinanceContractDTO contract, string sessionId)
      : base(specificPlatform, ftxIntraService, ftxLogger, logType, sellazaParams, type, contract, sessionId)
    {
      _specificPlatform = specificPlatform;
      _ftxIntraService = ftxIntraService;
      _ftxLogger = ftxLogger;
      _logType = logType;
      _sellazaParams = sellazaParams;
      _type = type;
      _contract = contract;
      _sessionId = sessionId;
      _fileManager = new FileManager(_specificPlatform, ftxIntraService, ftxLogger, logType);
    }

    #endregion

    #region public methods

    /// <summary>
    /// Throws NotSupportedException for any session type other than OutP001 and OutP008, before any
    /// download happens.
    /// </summary>
    public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
    {
      // testData fills five numeric upload options and validation one more; neither is changed
      // below, so each is always 0.
      int testData = 0;
      // process starts at 5, which the OutP001 case sets again, and becomes 8 for OutP008.
      int process = 5;
      int validation = 0;

      FileInfoExt xcaFileInfo = null;

      switch (_type)
      {
        case SessionTypeDTO.OutP001:
          process = 5;

          xcaFileInfo = await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem,
            FileExtension.P001);
          break;

        case SessionTypeDTO.OutP008:
          process = 8;

          xcaFileInfo = await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem,
            FileExtension.P008);
          break;

        default: throw new NotSupportedException();
      }

      // No file reference is passed, process goes in the sixth numeric position and validation in
      // the position after the batch log item, e.g. for OutP008 the options are 0, 0, 0, 0, 0, 8
      // and then 0.
      var uploadResponse = await UploadTask(xcaFileInfo, null, testData, testData, testData,
        testData, testData, process, batchLogItem, validation, logGuid,
        contractDetail);

      var result = new ExeResult
      {
        Result = uploadResponse.Result
      };

      // Code 0 continues the batch, codes 1 to 4 terminate it and any other code is a fatal error,
      // e.g. code 5 gives IspFatalError.
      if (uploadResponse.Result.ResultCode != 0)
      {
        switch (uploadResponse.Result.ResultCode)
        {
          case 1:
          case 2:
          case 3:
          case 4:
            result.Status = ExeStatus.IspTerminate;
            break;
          default:
            result.Status = ExeStatus.IspFatalError;
            break;
        }
      }
      else
      {
        result.Status = ExeStatus.IspContinue;
      }

      return result;
    }

    #endregion

    #region properties

    #region ISessionHandler implementaion

    public bool SetSessionInactive { get; private set; }

    #endregion

    #endregion
  }
}
