/*
 * Builds, shows and reads back the dialogs a user needs during an online banking session for one
 * contract: a plain info message, an SMS or e-code entry dialog, and a photo-TAN dialog that shows
 * a generated image. Each dialog is a MetaXchangeDTO page with Cancel and OK buttons, ending with
 * a shared general info group. It is passed to DialogManager.GetUserInputByFtxIntraTask, and the
 * entered code is read back by the property name of its response field. Results are wrapped in a
 * ChallengeUserInput whose ExeResult tells the caller to continue, to terminate after a cancel, or
 * to stop on a fatal error. For photo-TAN, an empty file is registered through the intra service,
 * its path is resolved, and the platform helper writes the image there before the dialog refers to
 * it by id. The QuitPooling and BackgroundCloseDialog flags are shared with callers and signal a
 * failed image step or a dialog closed from code.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZalviRia.ServiceContracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using System.Collections.Generic;
using Sellaza.Epayment.Ftx.CommModule.Common;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet
{
    /// <summary>
    /// One instance is bound to one login result and one batch log, both given to the constructor;
    /// the SMS, e-code and photo-TAN dialogs all log against that _batchLogDto.
    /// </summary>
    public class EvvizaNetDialogManager
    {
        protected readonly IHelperManager _specificPlatform;
        protected readonly IFtxLogManager _ftxLogger;
        /// <summary>
        /// Set to true when building the photo-TAN image throws, so the caller can stop its polling
        /// loop through QuitPooling; nothing in this class sets it back to false.
        /// </summary>
        private Boolean _quitPooling = false;
        /// <summary>
        /// Set by CloseModalDialog. Once set, it stays set unless a caller clears it through
        /// BackgroundCloseDialog, and every later SMS or e-code dialog then returns its default
        /// result.
        /// </summary>
        private Boolean _backgroundCloseDialog = false;
        protected readonly LogType _logType;
        protected readonly EvvizaParams _sellazaParams;
        protected readonly EvvizaLoginResult _loginResult;
        protected readonly DialogManager _dialogManager;
        protected readonly BatchLogDTO _batchLogDto;
        protected readonly IFtxIntraService _ftxIntraService;
        private Mutex _loggingMutex = new Mutex(true, Guid.NewGuid().ToString());

        /// <summary>
        /// Property names that tag page items. The response field and the lookup in
        /// GetDialogResponse4Challenge must both use _CHALLENGE_RESPONSE_PROP_TYPE, otherwise the
        /// entered code comes back as an empty string.
        /// </summary>
        private const string _ECODE_PROP_TYPE = "ecode";
        private const string _CHALLENGE_PROP_TYPE = "challenge";
        private const string _CHALLENGE_INFO_PROP_TYPE = "challengeInfo";
        private const string _GROUP0_PROP_TYPE = "groupData0";
        private const string _GROUP1_PROP_TYPE = "groupData1";
        private const string _GROUP2_PROP_TYPE = "groupData2";
        private const string _CREF_PROP_TYPE = "custRef";
        private const string _CNOT_PROP_TYPE = "chargeNot";
        private const string _CHALLENGE_RESPONSE_PROP_TYPE = "challengeResponse";
        private const string _NOPAY_PROP_TYPE = "noPay";
        private const string _AMOUNT_PROP_TYPE = "amount";
        /// <summary>
        /// Serializes ThreadSafeLog callers.
        /// </summary>
        private Object _lockObject = new Object();

        public bool QuitPooling { get => _quitPooling; set => _quitPooling = value; }
        public bool BackgroundCloseDialog { get => _backgroundCloseDialog; set => _backgroundCloseDialog = value; }

        public EvvizaNetDialogManager(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, BatchLogDTO batchLogDto, EvvizaParams sellazaParams, EvvizaLoginResult loginResult, DialogManager dialogManager)
        {
            _specificPlatform = specificPlatform;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _sellazaParams = sellazaParams;
            _batchLogDto = batchLogDto;
            _loginResult = loginResult;
            _dialogManager = dialogManager;
            _ftxIntraService = ftxIntraService;
        }

        /// <summary>
        /// Shows the message together with the contract info and waits for the dialog to close. The
        /// reply is not inspected, so Cancel and OK have the same effect. It logs against the
        /// batchLogDto argument, not the field.
        /// </summary>
        public async Task ShowInfoMessage(BatchLogDTO batchLogDto, string contractNumber, string message)
        {
            MetaXchangeDTO mx = GetMetaXchange4InfoMessage(contractNumber, message);
            var dialogResponse = 
                await _dialogManager.GetUserInputByFtxIntraTask(mx, batchLogDto, null);
        }



        /// <summary>
        /// Identification variant of the photo-TAN flow. If the image step fails, the id is
        /// Guid.Empty, no dialog is shown and the method returns null, so callers must check for
        /// null and may also check QuitPooling.
        /// </summary>
        public async Task<ChallengeUserInput> GetPhotoTanChallenge(string challenge, string fileName, ContractDetailDTO contract, BatchLogItemDTO batchLogItem)
        {
            ChallengeUserInput challengeUserInput = null;
            var imageId = await CreatePhotoTanFileTask(challenge, fileName, contract, batchLogItem);
            // CompareTo returns 0 only for an equal Guid, so the dialog opens for any id other
            // than Guid.Empty.
            if (imageId.CompareTo(Guid.Empty) != 0) challengeUserInput = await GetChallengeUserInput(_batchLogDto, imageId, contract.Number, false);
            return challengeUserInput;
        }

        /// <summary>
        /// Same flow as GetPhotoTanChallenge, but isSignature = true switches the dialog title and
        /// the QR instruction text to the signing wording.
        /// </summary>
        public async Task<ChallengeUserInput> GetPhotoTanSignatureResponse(string challenge, string fileName, ContractDetailDTO contract, BatchLogItemDTO batchLogItem)
        {
            ChallengeUserInput challengeUserInput = null;
            var imageId = await CreatePhotoTanFileTask(challenge, fileName, contract, batchLogItem);
            if (imageId.CompareTo(Guid.Empty) != 0) challengeUserInput = await GetChallengeUserInput(_batchLogDto, imageId, contract.Number, true);
            return challengeUserInput;
        }

        /// <summary>
        /// Passing null for noPayments makes GetMetaXchange4ChallengeDialog choose the SMS layout,
        /// which has no payment count or amount rows.
        /// </summary>
        public async Task<ChallengeUserInput> GetSmsSignatureResponse(string contractNumber)
        {
            return await GetChallengeUserInput(contractNumber, null, null);
        }

        /// <summary>
        /// A non-empty noPayments selects the e-code layout. amount must then be a decimal string
        /// in hundredths, because the layout divides it by 100.
        /// </summary>
        public async Task<ChallengeUserInput> GetECodeSignatureResponse(string contractNumber, string noPayments, string amount)
        {
            return await GetChallengeUserInput(contractNumber, noPayments, amount);
        }

        /// <summary>
        /// The flag is set before the window is closed, so that by the time the awaiting SMS or
        /// e-code dialog returns, GetChallengeUserInput already sees the close as coming from code
        /// and not from the user. The photo-TAN overload does not read this flag.
        /// </summary>
        public void CloseModalDialog(string dialogTitle)
        {
            _backgroundCloseDialog = true;
            _ftxIntraService.CloseDialogWindow(dialogTitle);
        }

        /// <summary>
        /// Shared path for SMS and e-code codes. It shows the dialog, then maps the reply to one of
        /// four outcomes: a background close, a null reply, a cancel, or IspContinue with the typed
        /// code.
        /// </summary>
        private async Task<ChallengeUserInput> GetChallengeUserInput(string contractNumber, string noPayments, string amount)
        {
            ChallengeUserInput challengeUserInput = new ChallengeUserInput();
            challengeUserInput.ExeResult = new ExeResult();
            MetaXchangeDTO mx = GetMetaXchange4ChallengeDialog(contractNumber, noPayments, amount);

            MetaXchangeDTO dialogResponse = await _dialogManager.GetUserInputByFtxIntraTask(mx, _batchLogDto, null);

            // A close from code returns the object as constructed: ExeResult keeps its defaults
            // and ResponseCode is unset, unlike the cancel and error branches.
            if (_backgroundCloseDialog) return challengeUserInput;

            // A null reply counts as a fatal error with result code 99, not as a user cancel.
            if (dialogResponse == null)
            {
                challengeUserInput.ExeResult.Status = ExeStatus.IspFatalError;
                challengeUserInput.ExeResult.Result.ResultCode = 99;
                challengeUserInput.ExeResult.Result.ResultDescription = "Dialog returned NULL";
                return challengeUserInput;
            }
            // A reply with no chosen button, for example a window closed without a click, is
            // treated exactly like Cancel and ends the session with IspTerminate.
            if (dialogResponse.Buttons.Data == null || dialogResponse.Buttons.Data.Key == MetaXchangeConverter.BUTTON_CANCEL_KEY)
            {
                challengeUserInput.ExeResult.Status = ExeStatus.IspTerminate;
                challengeUserInput.ExeResult.Result.ResultCode = 99;
                challengeUserInput.ExeResult.Result.ResultDescription = "172*Session cancelled by the user.";
                return challengeUserInput;
            }

            string challenge = String.Empty;
            // If the response field is missing from the reply, challenge stays empty, yet the
            // status below is still IspContinue.
            GetDialogResponse4Challenge(dialogResponse, out challenge);
            
            challengeUserInput.ExeResult.Status = ExeStatus.IspContinue;
            challengeUserInput.ExeResult.Result.ResultCode = 0;
            challengeUserInput.ExeResult.Result.ResultDescription = "Challange received from dialog.";
            challengeUserInput.ResponseCode = challenge;
            
            return challengeUserInput;
        }

        /// <summary>
        /// Static builder for the SMS and e-code pages. Cancel is added first and marked as the
        /// Cancel button, OK second and marked as the default; the layout is then chosen by whether
        /// noPayments is null or empty.
        /// </summary>
        private static MetaXchangeDTO GetMetaXchange4ChallengeDialog(string contractNumber, string noPayments, string amount)
        {
            MetaXchangeDTO dto = new MetaXchangeDTO();
            dto.MetaPage = new MetaDataPageDTO();
            dto.MetaPage.PageName = StringResource.EVVIZA_SigningFileDialogTitle1;

            dto.MetaPage.Title = StringResource.EVVIZA_SigningFileDialogTitle1;
            dto.Buttons = new MetaDataButtonsDTO();
            dto.Buttons.Items = new List<MetaDataChoiceDTO.Item>();
            dto.Buttons.UseRadioButtons = false;

            MetaDataChoiceDTO.Item item = new MetaDataChoiceDTO.Item();
            item.Key = MetaXchangeConverter.BUTTON_CANCEL_KEY;
            item.Name = StringResource.CancelDialogText;
            dto.Buttons.Items.Add(item);
            dto.Buttons.Cancel = item;

            item = new MetaDataChoiceDTO.Item();
            item.Key = MetaXchangeConverter.BUTTON_OK_KEY;
            item.Name = "OK";
            dto.Buttons.Items.Add(item);
            dto.Buttons.Default = item;

            // For example, GetSmsSignatureResponse passes null and gets the SMS layout; an empty
            // string does the same, and amount is then ignored.
            if (String.IsNullOrEmpty(noPayments))
            {
                dto.MetaPage.Items = GetPageItems4SmsChallengeDialog(contractNumber);
            }
            else
            {
                dto.MetaPage.Items = GetPageItems4ECodeChallengeDialog(contractNumber, noPayments, amount);
            }

            return dto;
        }

        private static List<MetaDataBaseDTO> GetPageItems4SmsChallengeDialog(string contractNumber)
        {
            List<MetaDataBaseDTO> result = new List<MetaDataBaseDTO>()
            {
                new MetaDataBaseDTO(){Label = StringResource.EVVIZA_SigningFileDialogSMSTitle2, IsReadOnly = true},
                new MetaDataStringDTO()
                {
                    PropertyName = _CHALLENGE_RESPONSE_PROP_TYPE,
                    Label = StringResource.EVVIZA_SMSCodeLabel,
                    IsReadOnly = false,
                    IsOptional = false
                }
            };
            // The instructions group comes after the editable code field and before the general
            // info group that closes every page.
            MetaDataGroupDTO groupData1 = new MetaDataGroupDTO() { Items = new List<MetaDataBaseDTO>(), PropertyName = _GROUP1_PROP_TYPE, Label = StringResource.EVVIZA_ValidationProcedureLabel };
            groupData1.Items.Add(new MetaDataBaseDTO(){ Label = StringResource.EVVIZA_SMSValidationTextLabel });
            result.Add(groupData1);

            MetaDataGroupDTO metaGroup = GetGeneralInfoGroup(contractNumber);
            result.Add(metaGroup);

            return result;
        }

        /// <summary>
        /// Public and static, so the other builders and outside code can append the same closing
        /// section: three read-only rows with the connection label, the communication type and the
        /// contract number.
        /// </summary>
        public static MetaDataGroupDTO GetGeneralInfoGroup(string contractNumber)
        {
            MetaDataGroupDTO item = new MetaDataGroupDTO() { Items = new List<MetaDataBaseDTO>(), PropertyName = _GROUP2_PROP_TYPE };
            item.Items.Add(new MetaDataBaseDTO() { Label = StringResource.HttpsCommunicationDialogText, InfoText = "Banque Cantonale Vaudoise", IsReadOnly = true });
            item.Items.Add(new MetaDataBaseDTO() { Label = StringResource.CommunicationTypeDialogText, InfoText = "BCVNET", IsReadOnly = true });
            // The contract number is shown as passed in; a null contractNumber leaves the InfoText
            // null.
            item.Items.Add(new MetaDataBaseDTO() { Label = StringResource.ContractDialogText + ":", InfoText = contractNumber, IsReadOnly = true });
            return item;
        }

        /// <summary>
        /// The page lists, in order: a heading, the editable code field, a group with the payment
        /// count and amount, four instruction lines, and the general info group.
        /// </summary>
        private static List<MetaDataBaseDTO> GetPageItems4ECodeChallengeDialog(string contractNumber, string noPayment, string amount)
        {
            List<MetaDataBaseDTO> result = new List<MetaDataBaseDTO>();
            result.Add(new MetaDataBaseDTO() { Label = StringResource.EVVIZA_SigningFileDialogECodeTitle2, InfoText = StringResource.EVVIZA_SigningFileDialogTitle3, IsReadOnly = true });

            result.Add(new MetaDataStringDTO()
            {
                PropertyName = _CHALLENGE_RESPONSE_PROP_TYPE,
                Label = StringResource.EVVIZA_ECodeLabel,
                IsReadOnly = false,
                IsOptional = false
            });

            MetaDataGroupDTO groupData0 = new MetaDataGroupDTO() { Items = new List<MetaDataBaseDTO>(), PropertyName = _GROUP0_PROP_TYPE };
            groupData0.Items.Add(new MetaDataBaseDTO() { Label = StringResource.EVVIZA_NoPayments, InfoText = noPayment, IsReadOnly = true });
            // Decimal.Parse uses the current culture and throws on a null or non-numeric string.
            // The exception is not caught here and propagates to the caller of
            // GetECodeSignatureResponse. Example: "12345" becomes 123.45 and is formatted as
            // "123.45", while "5" becomes 0.05 and is shown as "0.05".
            decimal amount100 = Decimal.Parse(amount) / 100;
            String amount100Str = String.Format("{0:0.00}", amount100);
            groupData0.Items.Add(new MetaDataBaseDTO() { Label = StringResource.EVVIZA_AmountLabel, InfoText = amount100Str, IsReadOnly = true });

            result.Add(groupData0);

            MetaDataGroupDTO groupData1 = new MetaDataGroupDTO() { Items = new List<MetaDataBaseDTO>(), PropertyName = _GROUP1_PROP_TYPE, Label = StringResource.EVVIZA_ValidationProcedureLabel };
            groupData1.Items.Add(new MetaDataBaseDTO() { Label = StringResource.EVVIZA_ECodeInstruction1 });
            groupData1.Items.Add(new MetaDataBaseDTO() { Label = StringResource.EVVIZA_ECodeInstruction2 });
            groupData1.Items.Add(new MetaDataBaseDTO() { Label = StringResource.EVVIZA_ECodeInstruction3 });
            groupData1.Items.Add(new MetaDataBaseDTO() { Label = StringResource.EVVIZA_ECodeInstruction4 });
            result.Add(groupData1);

            MetaDataGroupDTO groupData2 = GetGeneralInfoGroup(contractNumber);
            result.Add(groupData2);

            return result;
        }

        /// <summary>
        /// Returns the id of the file that holds the photo-TAN image, or Guid.Empty if any step
        /// throws. On failure it also sets _quitPooling so the caller can stop, and the exception
        /// is logged instead of rethrown.
        /// </summary>
        private async Task<Guid> CreatePhotoTanFileTask(string challenge, string fileName, ContractDetailDTO contract, BatchLogItemDTO batchLogItem)
        {
            Guid imageFileId = Guid.Empty;
            await _ftxLogger.DebugTask(_logType, "Entered CreatePhotoTanFileTask: ContractDetailDTO.Number = \"{0}\" BatchLogItemDTO.Id = \"{1}\"", contract.Number, batchLogItem.Id);
            try
            {
                await _ftxLogger.DebugTask(_logType, "Call FtxIntraService.CreateEmptyFile: Contract.Id = \"{0}\" batchLogItem.Id = \"{1}\" FileName = \"{2}\"",
                    contract.Id, batchLogItem.Id, fileName);
                // Registers an empty file record under the contract and batch log item, with the
                // same name and folder for both file arguments and the type tag "PTAN". The
                // returned id is the handle the dialog later uses for the image.
                imageFileId = await _dialogManager.FtxIntraService.CreateEmptyFile(
                    contract.Id,
                    batchLogItem.Id,
                    fileName,
                    "c:\\tmpData1\\",
                    fileName,
                    "c:\\tmpData1\\",
                    "PTAN"
                    );
                await _ftxLogger.DebugTask(_logType, "FtxIntraService.CreateEmptyFile returned: ImageFileId = \"{0}\"", imageFileId);
                // The id is turned into a full path, and the platform helper then renders the
                // challenge into that file, so the file exists before the dialog refers to it.
                string imageFullPath = await _dialogManager.FtxIntraService.GetFilePath(imageFileId);
                await _ftxLogger.DebugTask(_logType, "FtxIntraService.GetFilePath returned: ImageFullPath = \"{0}\"", imageFullPath);
                _specificPlatform.EvvizaExtensions.CreatePhotoTanLocally(imageFullPath, challenge);
            }
            catch (Exception ex)
            {
                await _ftxLogger.FatalExceptionTask(_logType, ex, "Fatal exception in CreatePhotoTanFileTask");
                _quitPooling = true;
                imageFileId = Guid.Empty;
            }
            return imageFileId;
        }

        /// <summary>
        /// Photo-TAN counterpart of the SMS/e-code reader. It passes this to
        /// GetUserInputByFtxIntraTask instead of null and does not check _backgroundCloseDialog;
        /// its null and cancel handling matches the other overload.
        /// </summary>
        private async Task<ChallengeUserInput> GetChallengeUserInput(BatchLogDTO batchLogDto, Guid imageId, string contractNumber, Boolean isSignature)
        {
            ChallengeUserInput challengeUserInput = new ChallengeUserInput();
            challengeUserInput.ExeResult = new ExeResult();
            MetaXchangeDTO mx = await GetMetaXchange4ChallengeDialog(imageId, contractNumber, isSignature);
            // The photo-TAN dialog is given a 180-second timeout; the SMS, e-code and info dialogs
            // do not set one here.
            mx.MetaPage.TimeoutInSeconds = 180;
            MetaXchangeDTO dialogResponse = await _dialogManager.GetUserInputByFtxIntraTask(mx, batchLogDto, this);
            if (dialogResponse == null)
            {
                challengeUserInput.ExeResult.Status = ExeStatus.IspFatalError;
                challengeUserInput.ExeResult.Result.ResultCode = 99;
                challengeUserInput.ExeResult.Result.ResultDescription = "Dialog returned NULL";
                return challengeUserInput;
            }
            if (dialogResponse.Buttons.Data == null || dialogResponse.Buttons.Data.Key == MetaXchangeConverter.BUTTON_CANCEL_KEY)
            {
                challengeUserInput.ExeResult.Status = ExeStatus.IspTerminate;
                challengeUserInput.ExeResult.Result.ResultCode = 99;
                challengeUserInput.ExeResult.Result.ResultDescription = "172*Session cancelled by the user.";
                return challengeUserInput;
            }

            string challenge = String.Empty;
            GetDialogResponse4Challenge(dialogResponse, out challenge);

            challengeUserInput.ExeResult.Status = ExeStatus.IspContinue;
            challengeUserInput.ExeResult.Result.ResultCode = 0;
            challengeUserInput.ExeResult.Result.ResultDescription = "Challange received from dialog.";
            challengeUserInput.ResponseCode = challenge;
            return challengeUserInput;
        }

        /// <summary>
        /// Same two-button setup as the static builder, but the title and page name switch between
        /// signature and identification wording. It is async only because the page items need the
        /// file path from the intra service.
        /// </summary>
        protected async Task<MetaXchangeDTO> GetMetaXchange4ChallengeDialog(Guid imageId, string contractNumber, Boolean isSignature)
        {
            MetaXchangeDTO dto = new MetaXchangeDTO();
            dto.MetaPage = new MetaDataPageDTO();
            dto.MetaPage.PageName = isSignature ? StringResource.SignatureLabel : StringResource.EVVIZA_Identification;

            dto.MetaPage.Title = isSignature ? StringResource.SignatureLabel : StringResource.EVVIZA_Identification; 
            dto.Buttons = new MetaDataButtonsDTO();
            dto.Buttons.Items = new List<MetaDataChoiceDTO.Item>();
            dto.Buttons.UseRadioButtons = false;

            MetaDataChoiceDTO.Item item = new MetaDataChoiceDTO.Item();
            item.Key = MetaXchangeConverter.BUTTON_CANCEL_KEY;
            item.Name = StringResource.CancelDialogText;
            dto.Buttons.Items.Add(item);
            dto.Buttons.Cancel = item;

            item = new MetaDataChoiceDTO.Item();
            item.Key = MetaXchangeConverter.BUTTON_OK_KEY;
            item.Name = "OK";
            dto.Buttons.Items.Add(item);
            dto.Buttons.Default = item;

            dto.MetaPage.Items = await GetPageItems4ChallengeDialog(imageId, contractNumber, isSignature);
            return dto;
        }

        /// <summary>
        /// The page holds the image item, a confirmation group with the QR instruction, and the
        /// general info group.
        /// </summary>
        private async Task<List<MetaDataBaseDTO>> GetPageItems4ChallengeDialog(Guid imageFileId, string contractNumber, Boolean isSignature)
        {
            List <MetaDataBaseDTO> result = new List<MetaDataBaseDTO>();

            MetaDataImageDTO imageItem = new MetaDataImageDTO();
            imageItem.IsReadOnly = true;

            // The path is fetched again from the intra service and stored as the image item's
            // Label, while ImageFile carries the id itself.
            imageItem.Label = await _dialogManager.FtxIntraService.GetFilePath(imageFileId);

            imageItem.PropertyName = "PhotoTanMosaic";
            imageItem.ImageFile = imageFileId;
            result.Add(imageItem);

            MetaDataGroupDTO groupData1 = new MetaDataGroupDTO() { Items = new List<MetaDataBaseDTO>(), PropertyName = _GROUP1_PROP_TYPE, Label = StringResource.EVVIZA_ConfirmationLabel };
            groupData1.Items.Add(new MetaDataBaseDTO() { Label = isSignature ? StringResource.EVVIZA_QRInfoLabelSignFile : StringResource.EVVIZA_QRInfoLabel });
            result.Add(groupData1);

            MetaDataGroupDTO metaGroup = GetGeneralInfoGroup(contractNumber);
            result.Add(metaGroup);

            return result;
        }

        /// <summary>
        /// Looks up the string item named _CHALLENGE_RESPONSE_PROP_TYPE in the reply's page items.
        /// If no such item is found, challenge stays string.Empty instead of null.
        /// </summary>
        private void GetDialogResponse4Challenge(MetaXchangeDTO mx, out string challenge)
        {
            challenge = string.Empty;
            MetaDataStringDTO propChallenge = MetaXchangeConverter.GetMetaDataStringDTO(mx.MetaPage.Items, _CHALLENGE_RESPONSE_PROP_TYPE);
            if(propChallenge != null)
            {
                challenge = propChallenge.Data;
            }
        }

        /// <summary>
        /// Uses the e-code login title for any message and still offers both buttons, although
        /// ShowInfoMessage ignores which one is pressed.
        /// </summary>
        private static MetaXchangeDTO GetMetaXchange4InfoMessage(string contractNumber, string message)
        {
            MetaXchangeDTO dto = new MetaXchangeDTO();
            dto.MetaPage = new MetaDataPageDTO();
            dto.MetaPage.PageName = StringResource.EVVIZA_LoginWithECodeDialogText;

            dto.MetaPage.Title = StringResource.EVVIZA_LoginWithECodeDialogText; ;
            dto.Buttons = new MetaDataButtonsDTO();
            dto.Buttons.Items = new List<MetaDataChoiceDTO.Item>();
            dto.Buttons.UseRadioButtons = false;

            MetaDataChoiceDTO.Item item = new MetaDataChoiceDTO.Item();
            item.Key = MetaXchangeConverter.BUTTON_CANCEL_KEY;
            item.Name = StringResource.CancelDialogText;
            dto.Buttons.Items.Add(item);
            dto.Buttons.Cancel = item;

            item = new MetaDataChoiceDTO.Item();
            item.Key = MetaXchangeConverter.BUTTON_OK_KEY;
            item.Name = "OK";
            dto.Buttons.Items.Add(item);
            dto.Buttons.Default = item;

            dto.MetaPage.Items = GetPageItems4InfoMessage(contractNumber, message);
            return dto;
        }

        private static List<MetaDataBaseDTO> GetPageItems4InfoMessage(string contractNumber, string message)
        {
            List<MetaDataBaseDTO> result = new List<MetaDataBaseDTO>();

            // Unlike the groups on the challenge pages, this group gets no PropertyName; only its
            // label and the message line are set.
            MetaDataGroupDTO groupData1 = new MetaDataGroupDTO() { Items = new List<MetaDataBaseDTO>(),  Label = StringResource.EVVIZA_ValidationProcedureLabel };   
            groupData1.Items.Add(new MetaDataBaseDTO() { Label = message});
            result.Add(groupData1);

            MetaDataGroupDTO metaGroup = GetGeneralInfoGroup(contractNumber);
            result.Add(metaGroup);

            return result;
        }

        /// <summary>
        /// Holds _lockObject while DebugTask is called, so concurrent callers start their log
        /// writes one at a time.
        /// </summary>
        public async Task ThreadSafeLog(LogType logType, string message, params object[] args)
        {
            lock (_lockObject)
            {
                _ftxLogger.DebugTask(logType, message, args);
            }
        }

    }
}
