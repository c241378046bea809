/*
 * Uploads one outgoing payment file for a batch log item. It turns the item's "belanztype"
 * parameter into three 0/1 flags, then uses the handler's session type to pick the file extension
 * and the numeric upload options. It downloads the file through FileManager and hands the file and
 * options to the inherited UploadTask. The upload's result code is then mapped to an ExeStatus,
 * and the raw upload response is stored as a text file on the batch log item. The constructor
 * arguments go to the base class and are also kept in fields.
 */
using System;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EFinance;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EFinance.SessionTypes
{
  public class EZagUploadHandler : BaseUploadHandler, ISessionHandler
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

    private readonly FileManager _fileManager;

    #endregion

    #region constructors

    public EZagUploadHandler(ZalviRia.ServiceContracts.IHelperManager specificPlatform, IFtxIntraService ftxIntraService,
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
      // Built once per handler and used for the download, the response file name and the
      // attachment of the response file.
      _fileManager = new FileManager(_specificPlatform, ftxIntraService, ftxLogger, logType);
    }

    #endregion

    #region public methods

    /// <summary>
    /// Returns the upload's result with a Status of continue (code 0), terminate (codes 1 to 4) or
    /// fatal error (any other code); an unsupported session type throws NotSupportedException
    /// before anything is downloaded.
    /// </summary>
    public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
    {
      //Belastungsanzeigen
      int belanzType;
      var orderType = 0;
      var ftrEqual = 0;
      var qrrEqual = 0;
      var layoutType = 0;
      var showNotProcessed = 0;
      var reserved = 0;
      var foreignEqual = 0;
      // The attribute is read with "0" as the fallback argument; if the value is not an integer,
      // or is an integer outside 0 to 7, all three flags stay 0, the same as type 0.
      if (int.TryParse(XmlUtil.GetAttributeValue(batchLogItem.Parameter, "belanztype", "value", "0"), out belanzType))
      {
        // Each value sets a fixed combination of the ftr, qrr and foreign flags, e.g. 5 sets all
        // three, 6 sets ftr and foreign, 7 sets only foreign.
        switch (belanzType)
        {
          case 0:
            break;
          case 1:
            ftrEqual = 1;
            break;
          case 2:
            qrrEqual = 1;
            break;
          case 3:
            ftrEqual = 1;
            qrrEqual = 1;
            break;
          case 4:
            foreignEqual = 1;
            qrrEqual = 1;
            break;
          case 5:
            ftrEqual = 1;
            foreignEqual = 1;
            qrrEqual = 1;
            break;
          case 6:
            ftrEqual = 1;
            foreignEqual = 1;
            break;
          case 7:
            foreignEqual = 1;
            break;
        }
      }

      FileInfoExt xcaFileInfo = null;
      switch (_type)
      {
        case SessionTypeDTO.OutEzag:
          orderType = 0;
          layoutType = 0;
          showNotProcessed = 0;

          xcaFileInfo = await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem,
            FileExtension.EZAG);
          break;

        // Direct debit uploads use showNotProcessed 4 instead of 0 and force foreignEqual back to
        // 0, whatever belanztype set.
        case SessionTypeDTO.OutDdPf:
          orderType = 0;
          layoutType = 0;
          showNotProcessed = 4;
          foreignEqual = 0;

          xcaFileInfo = await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem,
            FileExtension.DD);
          break;

        // The EZAG variants all download the same extension and differ only in orderType (2 for
        // Prio and Lohn) and layoutType (1 for Exp and Lohn).
        case SessionTypeDTO.OutEzagPrio:
          orderType = 2;
          layoutType = 0;
          showNotProcessed = 0;

          xcaFileInfo = await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem,
            FileExtension.EZAG);
          break;

        case SessionTypeDTO.OutEzagExp:
          orderType = 0;
          layoutType = 1;
          showNotProcessed = 0;

          xcaFileInfo = await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem,
            FileExtension.EZAG);
          break;

        case SessionTypeDTO.OutEzagLohn:
          orderType = 2;
          layoutType = 1;
          showNotProcessed = 0;

          xcaFileInfo = await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem,
            FileExtension.EZAG);
          break;

        default: throw new NotSupportedException();
      }

      // The reference passed to the upload is derived from the downloaded file's FTX file name.
      var fileRef = GenPostfinanceFileRef(xcaFileInfo.FtxFileInfo.FtxFilename);
      // reserved is always 0 here; note that foreignEqual is passed before qrrEqual, so keep the
      // argument positions when editing.
      var uploadResponse = await UploadTask(xcaFileInfo, fileRef, orderType,
        ftrEqual, foreignEqual, qrrEqual,
        layoutType, showNotProcessed, batchLogItem, reserved, logGuid,
        contractDetail);

      var result = new ExeResult
      {
        Result = uploadResponse.Result
      };

      if (uploadResponse.Result.ResultCode != 0)
      {
        // Example: code 3 gives IspTerminate, while 7 or -1 gives IspFatalError.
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

      // Add response to list (BatchLogItem)
      var respFileName = await _fileManager.GenerateResponseFileNameTask("EFN", xcaFileInfo.FtxFileInfo.OriginalName, "txt");
      if (!await _fileManager.AddFile2BatchLogItem(batchLogItem, contractDetail, respFileName,
        uploadResponse.UploadData, "AUTO.PTK.EFIN"))
      {
        // A failed attachment is only logged and appended to the result description; it does not
        // change the status chosen above.
        await _ftxLogger.ErrorTask(_logType,
          "LogGuid = \"{0}\" Message = \"Response file is NOT added to BatchLogItemDTO\"",
          logGuid);

        uploadResponse.Result.ResultDescription = uploadResponse.Result.ResultDescription +
                                                  "; Response file is NOT added to BatchLogItemDTO";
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
