/*
 * Gets a user's response code for an image challenge and shows error dialogs.
 * GetSecureSignResponseCode clears older SecureSign files, then CreateSecureSignFileTask registers
 * an empty file through the FtxIntraService of the shared DialogManager, writes the decoded
 * challenge bytes into it and updates it. GetResponseCode then builds a page with the image, a
 * required text field and two info groups, and sends it through DialogManager. It turns the reply
 * into a ChallengeUserInput whose status and code say whether to continue, stop or fail.
 * GetErrorMessage is separate: it posts a page with one visible button straight to the injected
 * service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using ZalviRia.ServiceContracts;

using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.DirectNet {

    public class DxiDialogManager {

        #region Initializations

        protected readonly IHelperManager _specificPlatform;
        protected readonly FileManager _fileManager;

        protected readonly IFtxLogManager _ftxLogger;
        protected readonly LogType _logType;
        /// <summary>
        /// Used for two things: showing the challenge dialog, and reaching its FtxIntraService
        /// property for every file call. _ftxIntraService is read only by GetErrorMessage.
        /// </summary>
        protected readonly DialogManager _commonDialog;
        protected readonly BatchLogDTO _batchLogDto;
        /// <summary>
        /// Supplies the contract number and bank name shown in the dialog; CreateSecureSignFileTask
        /// gets the same object as a parameter and reads its Id.
        /// </summary>
        private readonly ContractDetailDTO _contract;
        protected readonly IFtxIntraService _ftxIntraService;

        private const string _GROUP1_PROP_TYPE = "groupData1";
        private const string _GROUP2_PROP_TYPE = "groupData2";
        /// <summary>
        /// Must be the same string the input field is given in GetPageItems4PiktogrammDialog and
        /// the one GetDialogResponse4Challenge searches for, or the typed code is never found.
        /// </summary>
        private const string _CHALLENGE_RESPONSE_PROP_TYPE = "challengeResponse";

        public DxiDialogManager(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, BatchLogDTO batchLogDto, ContractDetailDTO contract, DialogManager dialogManager, FileManager fileManager) {
            this._specificPlatform = specificPlatform;

            this._ftxLogger = ftxLogger;
            this._logType = logType;
            this._batchLogDto = batchLogDto;
            this._contract = contract;
            this._commonDialog = dialogManager;
            this._ftxIntraService = ftxIntraService;
            this._fileManager = fileManager;
        }

        #endregion

        #region DXI-Dialogs
        /// <summary>
        /// Returns null, without showing a dialog, when no file id comes back. Otherwise it returns
        /// the result of GetResponseCode. When stringsToShow is given, it needs at least four
        /// entries; GetPageItems4PiktogrammDialog explains their order.
        /// </summary>
        public async Task<ChallengeUserInput> GetSecureSignResponseCode(string challenge, BatchLogItemDTO batchLogItem, List<string> stringsToShow = null) {
            ChallengeUserInput userInput = null;

            // The temp folder is emptied and awaited before the new SecureSign file is created,
            // so any exception it throws reaches this caller.
            await this._fileManager.EmptyTempFolder("SecureSign*");
            Guid imageFileId = await this.CreateSecureSignFileTask(challenge, this._contract, batchLogItem);

            // Guid.Empty means no file was registered, so there is no image to show, and callers
            // must handle the null result.
            if (imageFileId.CompareTo(Guid.Empty) != 0) {
                userInput = await this.GetResponseCode(this._batchLogDto, imageFileId, this._contract.Number, stringsToShow);
            }

            return userInput;
        }

        /// <summary>
        /// Has three outcomes: no reply gives IspFatalError with code 99; Cancel or no button gives
        /// IspTerminate with code 99; anything else gives IspContinue with code 0 and the entered
        /// text in ResponseCode.
        /// </summary>
        private async Task<ChallengeUserInput> GetResponseCode(BatchLogDTO batchLogDto, Guid imageFileId, string contractNumber, List<string> stringsToShow = null) {
            ChallengeUserInput response = new ChallengeUserInput() { ExeResult = new ExeResult() };
            
            MetaXchangeDTO mx = await GetMetaXchange4PiktogrammDialog(imageFileId, contractNumber, stringsToShow);
            // Set after the page is built, so the dialog gets a limit of 180 seconds, that is
            // three minutes, whatever the page held before.
            mx.MetaPage.TimeoutInSeconds = 180; 
            MetaXchangeDTO dialogResponse = await this._commonDialog.GetUserInputByFtxIntraTask(mx, batchLogDto, null);

            if (dialogResponse == null) {
                response.ExeResult.Status = ExeStatus.IspFatalError;
                response.ExeResult.Result.ResultCode = 99;
                response.ExeResult.Result.ResultDescription = "Dialog returned NULL";

                return response;
            }

            // A reply with no pressed button is handled exactly like Cancel.
            if (dialogResponse.Buttons.Data == null || dialogResponse.Buttons.Data.Key == MetaXchangeConverter.BUTTON_CANCEL_KEY) {
                response.ExeResult.Status = ExeStatus.IspTerminate;
                response.ExeResult.Result.ResultCode = 99;
                response.ExeResult.Result.ResultDescription = "172*Session cancelled by the user.";

                return response;
            }

            // If the field is missing from the reply, the status is still IspContinue but
            // ResponseCode is an empty string.
            string challengeResponse = string.Empty;
            this.GetDialogResponse4Challenge(dialogResponse, out challengeResponse);

            response.ExeResult.Status = ExeStatus.IspContinue;
            response.ExeResult.Result.ResultCode = 0;
            response.ExeResult.Result.ResultDescription = "Challange received from dialog.";

            response.ResponseCode = challengeResponse;

            return response;
        }

        /// <summary>
        /// The steps must run in this order: create the file record to get an id, look up its path
        /// by that id, write the bytes, then call UpdateFile. An invalid base64 challenge makes
        /// Convert.FromBase64String throw a FormatException after the empty file already exists.
        /// The result of Write2File is only logged, so the id is returned even when the write
        /// fails.
        /// </summary>
        protected async Task<Guid> CreateSecureSignFileTask(string challenge, ContractDetailDTO contract, BatchLogItemDTO batchLogItem) {
            Guid imageFileId = Guid.Empty;

            // The name matches the "SecureSign*" pattern that GetSecureSignResponseCode clears, so
            // each call removes the image left by the previous one.
            string imageFileName = "SecureSign.000.png";

            await this._ftxLogger.DebugTask(this._logType, "Call FtxIntraService.CreateEmptyFile: Contract.Id = \"{0}\" batchLogItem.Id = \"{1}\" FileName = \"{2}\"", contract.Id, batchLogItem.Id, imageFileName);

            imageFileId = await this._commonDialog.FtxIntraService.CreateEmptyFile(contract.Id, batchLogItem.Id, imageFileName, "c:\\tmpData\\", imageFileName, "c:\\tmpData\\", "PTAN");

            await this._ftxLogger.DebugTask(this._logType, "FtxIntraService.CreateEmptyFile returned: ImageFileId = \"{0}\"", imageFileId);             
            await this._ftxLogger.DebugTask(this._logType, "Call FtxIntraService.GetFilePath");
            string imageFileFullPath = await this._commonDialog.FtxIntraService.GetFilePath(imageFileId);            

            await this._ftxLogger.DebugTask(this._logType, "FtxIntraService.GetFilePath returned: ImageFullPath = \"{0}\"", imageFileFullPath);
            byte[] dataArr = Convert.FromBase64String(challenge);
            
            // This FileManager is built from the service held by _commonDialog, not taken from the
            // injected _fileManager.
            FileManager fileManager = new FileManager(this._specificPlatform, this._commonDialog.FtxIntraService, this._ftxLogger, this._logType);
            bool isWritten = await fileManager.Write2File(imageFileFullPath, dataArr);

            await this._ftxLogger.DebugTask(this._logType, " Write piktogramm into file: IsWritten = \"{0}\"", isWritten);

            await this._ftxLogger.DebugTask(this._logType, "Call FtxIntraService.UpdateFile");
            await this._commonDialog.FtxIntraService.UpdateFile(imageFileId);

            return imageFileId;
        }

        /// <summary>
        /// Adds Cancel first and marks it as Buttons.Cancel, then OK as Buttons.Default, with radio
        /// buttons off. GetResponseCode compares the pressed key with BUTTON_CANCEL_KEY.
        /// </summary>
        private async Task<MetaXchangeDTO> GetMetaXchange4PiktogrammDialog(Guid imageFileId, string contractNumber, List<string> stringsToShow = null) {
            MetaXchangeDTO mx = new MetaXchangeDTO();
            
            mx.MetaPage = new MetaDataPageDTO();
            mx.MetaPage.PageName = StringResource.ChallengeDialog;
            mx.MetaPage.Title = StringResource.ChallengeDialog;

            mx.Buttons = new MetaDataButtonsDTO();
            mx.Buttons.Items = new List<MetaDataChoiceDTO.Item>();
            mx.Buttons.UseRadioButtons = false;

            MetaDataChoiceDTO.Item choice = new MetaDataChoiceDTO.Item();
            choice.Key = MetaXchangeConverter.BUTTON_CANCEL_KEY;
            choice.Name = StringResource.CancelDialogText;
            mx.Buttons.Items.Add(choice);

            mx.Buttons.Cancel = choice;

            choice = new MetaDataChoiceDTO.Item();
            choice.Key = MetaXchangeConverter.BUTTON_OK_KEY;
            choice.Name = "OK";
            mx.Buttons.Items.Add(choice);

            mx.Buttons.Default = choice;

            MetaDataPageDTO p = mx.MetaPage;

            p.Items = await this.GetPageItems4PiktogrammDialog(imageFileId, contractNumber, stringsToShow);

            p = null;

            return mx;
        }

        /// <summary>
        /// Returns four items in this order: the image, the required response field, a group
        /// holding one label, and the general info group. The list entries are used by index: [0]
        /// the image info text, [1] the field label, [2] the group label, [3] the label inside the
        /// group. A caller's list with fewer than four entries throws ArgumentOutOfRangeException.
        /// </summary>
        private async Task<List<MetaDataBaseDTO>> GetPageItems4PiktogrammDialog(Guid imageFileId, string contractNumber, List<string> resourcesToShow = null) {
            List<MetaDataBaseDTO> items = new List<MetaDataBaseDTO>();
            
            if (resourcesToShow == null) {
                resourcesToShow = new List<string>(new string[] { StringResource.DXI_PiktogrammInfoText, StringResource.DXI_ResponseCode, StringResource.DXI_ConfirmationLabel, StringResource.DXI_PiktoInfoLabel});
            }

            MetaDataImageDTO imageItem = new MetaDataImageDTO() { InfoText = resourcesToShow[0], IsReadOnly = true };
            MetaDataImageDTO m = imageItem;
            // The path is looked up again from the file id and becomes the image item's Label; m
            // is the same object as imageItem.
            string imageFileFullPath = await this._commonDialog.FtxIntraService.GetFilePath(imageFileId);
            m.Label = imageFileFullPath;
            m = null;

            imageItem.PropertyName = "PhotoTanMosaic";
            imageItem.ImageFile = imageFileId;
            items.Add(imageItem);
            
            // IsOptional false makes this the only field the user must fill in.
            items.Add(new MetaDataStringDTO() { PropertyName = _CHALLENGE_RESPONSE_PROP_TYPE, Label = resourcesToShow[1], IsReadOnly = false, IsOptional = false });

            MetaDataGroupDTO group1Item = new MetaDataGroupDTO() { Items = new List<MetaDataBaseDTO>(), PropertyName = _GROUP1_PROP_TYPE, Label = resourcesToShow[2] };
            group1Item.Items.Add(new MetaDataBaseDTO() { Label = resourcesToShow[3] });

            items.Add(group1Item);

            MetaDataGroupDTO group2Item = this.GetGeneralInfoGroup(contractNumber);

            items.Add(group2Item);
            return items;
        }

        /// <summary>
        /// Builds two read-only rows: the bank name from _contract, and the given contract number
        /// under the contract label with a colon appended, so a label text of "Contract" is shown
        /// as "Contract:".
        /// </summary>
        public MetaDataGroupDTO GetGeneralInfoGroup(string contractNumber) {
            MetaDataGroupDTO group = new MetaDataGroupDTO() { Items = new List<MetaDataBaseDTO>(), PropertyName = _GROUP2_PROP_TYPE };

            group.Items.Add(new MetaDataBaseDTO() { Label = StringResource.HttpsCommunicationDialogText, InfoText = this._contract.BankName, IsReadOnly = true });
            string contArr = StringResource.ContractDialogText + ":";
            group.Items.Add(new MetaDataBaseDTO() { Label = contArr, InfoText = contractNumber, IsReadOnly = true });

            return group;
        }

        /// <summary>
        /// Shows an error page whose only visible button is OK. The Cancel choice is still added to
        /// Items but hidden. The value NeedUserInput returns is not read.
        /// </summary>
        public async Task GetErrorMessage(string errorTitle, string errorMessage, BatchLogItemDTO batchLog) {
            
            MetaXchangeDTO metaXchange = new MetaXchangeDTO();

            metaXchange.MetaPage = new MetaDataPageDTO();
            metaXchange.MetaPage.PageName = StringResource.ErrorDialog;
            metaXchange.MetaPage.Title = StringResource.ErrorDialog;

            metaXchange.Buttons = new MetaDataButtonsDTO();
            metaXchange.Buttons.Items = new List<MetaDataChoiceDTO.Item>();

            MetaDataChoiceDTO.Item choice = new MetaDataChoiceDTO.Item();
            choice.Key = MetaXchangeConverter.BUTTON_CANCEL_KEY;
            choice.Name = StringResource.CancelDialogText;

            MetaDataChoiceDTO.Item choiceOk = new MetaDataChoiceDTO.Item();
            choiceOk.Key = MetaXchangeConverter.BUTTON_OK_KEY;
            choiceOk.Name = "OK";

            metaXchange.Buttons.Items.Add(choice);
            metaXchange.Buttons.Items.Add(choiceOk);

            metaXchange.Buttons.Cancel = choice;
            metaXchange.Buttons.Cancel.IsVisible = false;
            metaXchange.Buttons.Default = choiceOk;

            List<MetaDataBaseDTO> metaInfoList = new List<MetaDataBaseDTO>();
            var metaInfo = new MetaDataBaseDTO();
            metaInfo.Label = errorTitle;
            metaInfo.PropertyName = "ErrorTitle";

            metaInfoList.Add(metaInfo);
            // Setting this after Add still reaches the page, because the list holds the same
            // object.
            metaInfo.InfoText = errorMessage;
            
            metaXchange.MetaPage.Items = metaInfoList;

            // A fresh Guid makes the name unique for each call, even for the same batch log. The
            // two GUID strings are joined with no separator between them.
            var dialogGroupName = "Global\\" + batchLog.Id.ToString() + Guid.NewGuid().ToString();

            await this._ftxIntraService.NeedUserInput(batchLog.Id, metaXchange.MetaPage, metaXchange.Buttons, dialogGroupName);
        }
        #endregion

        #region Private Method

        /// <summary>
        /// Leaves challenge empty when no string item has the response property name; otherwise it
        /// copies that item's Data as it is.
        /// </summary>
        private void GetDialogResponse4Challenge(MetaXchangeDTO mx, out string challenge) {
            challenge = string.Empty;

            MetaDataStringDTO stringDTO = MetaXchangeConverter.GetMetaDataStringDTO(mx.MetaPage.Items, _CHALLENGE_RESPONSE_PROP_TYPE);

            if (stringDTO != null) {
                challenge = stringDTO.Data;
            }
        }        

        #endregion
    }
}
