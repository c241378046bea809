/*
 * Drives the login, code, selection and confirmation dialogs of a batch run. Public methods pick a
 * QuestionType from what is already known (contract number, password, user id), GetDialogData
 * turns it into a DialogView of up to three labelled fields, and GetUserInputTask sends that view
 * through GetUserInputByFtxIntraTask and reads the answer back. The exchange posts the page with
 * NeedUserInput and then fetches the reply with GetUserInput, both keyed by the batch log id.
 * Selection and confirmation dialogs skip the DialogView step and build their MetaXchangeDTO
 * directly. Failures are logged as fatal and rethrown, except in three credential methods that log
 * and return null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Resources;

namespace Sellaza.Epayment.Ftx.CommModule.Common.UI
{
    /// <summary>
    /// Manages the interaction with the user.
    /// </summary>
    public class DialogManager
    {
        #region internal methods

        /// <summary>
        /// Read-only access to the injected intra service. GetDialogData uses it to resolve a photo
        /// TAN image path, and GetUserInputByFtxIntraTask uses it for the
        /// NeedUserInput/GetUserInput exchange.
        /// </summary>
        public Sellaza.Epayment.Ftx.InternalContracts.IFtxIntraService FtxIntraService
        {
            get
            {
                return this._ftxIntra;
            }
        }

        /// <summary>
        /// Tries to retrieve a value from the Id.
        /// </summary>
        /// <param name="key">Id to attempt to retrieve the key from.</param>
        /// <returns>returns the index stored in the id, reduced by the off-set (200)</returns>
        public static Int16 GetIndex(Guid key)
        {
            // Guid.ToByteArray stores the third Guid component in bytes 6 and 7, and BitConverter
            // reads them in the machine's byte order. Example: bytes 0xCB 0x00 on a little-endian
            // machine read as 203, so the method returns 3. A stored value below 200 yields a
            // negative index, which the selection methods treat as no selection. The int result of
            // the subtraction is cast back to Int16, so out-of-range values wrap in an unchecked
            // context.
            byte[] b = key.ToByteArray();

            return (Int16)(BitConverter.ToInt16(b, 6) - 200);
        }

        #endregion

        #region constructors and destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogManager"/> class.
        /// </summary>
        /// <param name="ftxIntra">The FTX intra.</param>
        /// <param name="ftxLogger">The FTX logger.</param>
        public DialogManager(
            IFtxIntraService ftxIntra,
            IFtxLogManager ftxLogger)
        {
            // Both dependencies are stored as given. The logger records entry, exit and fatal
            // records, and the intra service carries the request/response exchange.
            this._ftxIntra = ftxIntra;
            this._ftxLogger = ftxLogger;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Builds the field layout for a question. The defaults describe a one-field
        /// contract-number page with text fields txtP1, txtP2 and txtP3, and each case then
        /// overwrites only what differs. Properties a case does not touch keep their defaults:
        /// Property3Type stays Text for every question, and Property3Name stays txtP3 unless a case
        /// sets it. A QuestionType with no case keeps the default contract-number layout.
        /// </summary>
        private DialogView GetDialogData(QuestionType questionType, AuthModeDTO contractAuthMode)
        {
            DialogView result = new DialogView();

            // Field 2 and field 3 labels and semantics are set even when ParametersCount is 1, so
            // later cases can enable those fields by raising the count and changing names and
            // types.
            result.ParametersCount = 1;
            result.PageName = "Login";
            result.PageTitle = StringResource.CommunicationLoginPageTitle;
            result.Param1Semantic = "Contractnumber";
            result.Property1Name = "txtP1";
            result.Property1Type = MetaDataItemType.Text;
            result.Property1Label = StringResource.ContractDialogText;
            result.Property1SndLabel = StringResource.ConfirmationPasswordDialogView;
            result.Param2Semantic = "Password";
            result.Property2Name = "txtP2";
            result.Property2Type = MetaDataItemType.Text;
            result.Property2Label = StringResource.PasswordDialogView;
            result.Property2SndLabel = StringResource.ConfirmationPasswordDialogView;
            result.Param3Semantic = "BenutzerId(E-Finance)";
            result.Property3Name = "txtP3";
            result.Property3Type = MetaDataItemType.Text;
            result.Property3Label = StringResource.UserIdentificationDialogView;
            result.Property3SndLabel = "-";
            result.IsProperty3Required = false;

            switch (questionType)
            {
                // Example: this layout shows three fields. txtP1 is text for the contract number,
                // pwdP2 is a password without confirmation, and txtB3 is a required text field for
                // the next code. GetDialogResponse returns them as Response1, Response2 and
                // Response3 in that order.
                case QuestionType.ContractAndPasswordAndNextPos:
                    result.ParametersCount = 3;
                    result.PageName = "Login";
                    result.PageTitle = StringResource.CommunicationLoginPageTitle;
                    result.Param1Semantic = "Contractnumber";
                    result.Property1Label = StringResource.ContractDialogText;
                    result.Param2Semantic = "Password";
                    result.Property2Label = StringResource.PasswordDialogView;
                    result.Property2Type = MetaDataItemType.PasswordWithoutConfirm;
                    result.Property2Name = "pwdP2";
                    result.Param3Semantic = "Next Streichlisten-Code";
                    result.Property3Name = "txtB3";
                    result.IsProperty3Required = true;
                    result.Property3Label = StringResource.NextCodeDialogView;
                    break;
                // The password moves to field 1 under the name pwd and the code goes to field 2 as
                // txtB2. This is why GetUserAccountPasswordAndStringlistCodeTask reads the
                // password from Response1 and the code from Response2 for this question.
                case QuestionType.PasswordAndNextPos:
                    result.ParametersCount = 2;
                    result.PageName = "Login";
                    result.PageTitle = StringResource.CommunicationLoginPageTitle;
                    result.Param1Semantic = "Password";
                    result.Property1Name = "pwd";
                    result.Property1Label = StringResource.PasswordDialogView;
                    result.Property1Type = MetaDataItemType.PasswordWithoutConfirm;
                    result.Param2Semantic = "Next Streichlisten-Code";
                    result.Property2Label = StringResource.NextCodeDialogView;
                    result.Property2Name = "txtB2";
                    break;
                // Same shape as ContractAndPasswordAndNextPos, but the third field holds a user id
                // that may be left empty because IsProperty3Required is false.
                case QuestionType.ContractAndPasswordAndUserId:
                    result.ParametersCount = 3;
                    result.PageName = "Login";
                    result.PageTitle = StringResource.CommunicationLoginPageTitle;
                    result.Param1Semantic = "Contractnumber";
                    result.Property1Label = StringResource.ContractDialogText;
                    result.Param2Semantic = "Password";
                    result.Property2Label = StringResource.PasswordDialogView;
                    result.Property2Type = MetaDataItemType.PasswordWithoutConfirm;
                    result.Property2Name = "pwdP2";
                    result.Param3Semantic = "BenutzerId";
                    result.Property3Name = "txtB3";
                    result.IsProperty3Required = false;
                    result.Property3Label = StringResource.UserIdentificationDialogView;
                    break;
                // Password in field 1 and user id in field 2. GetUserIdAccountAndPasswordTask
                // reads them as Response1 and Response2.
                case QuestionType.PasswordAndUserId:
                    result.ParametersCount = 2;
                    result.PageName = "Login";
                    result.PageTitle = StringResource.CommunicationLoginPageTitle;
                    result.Param1Semantic = "Password";
                    result.Property1Name = "pwd";
                    result.Property1Label = StringResource.PasswordDialogView;
                    result.Property1Type = MetaDataItemType.PasswordWithoutConfirm;
                    result.Param2Semantic = "Benutzer-Id";
                    result.Property2Label = StringResource.UserIdentificationDialogView;
                    result.Property2Name = "txtB2";
                    break;
                // The contract number stays in field 1 under txtP1 and the password goes to field
                // 2 as pwdP2. Together with the Password case, this means both layouts return the
                // password in Response2.
                case QuestionType.ContractAndPassword:
                    result.ParametersCount = 2;
                    result.PageName = "Login";
                    result.PageTitle = StringResource.CommunicationLoginPageTitle;
                    result.Param1Semantic = "Contractnumber";
                    result.Property1Label = StringResource.ContractDialogText;
                    result.Param2Semantic = "Password";
                    result.Property2Label = StringResource.PasswordDialogView;
                    result.Property2Type = MetaDataItemType.PasswordWithoutConfirm;
                    result.Property2Name = "pwdP2";
                    break;
                // Both new-password questions share one layout: the code in field 1 and the new
                // password in field 2 as a confirmed password field. This matches how
                // GetNewPasswordTask reads Response1 and Response2.
                case QuestionType.SmsTanAndNewPassword:
                case QuestionType.MatrixAndNewPassword:
                    result.ParametersCount = 2;
                    result.PageName = "Login";
                    result.PageTitle = StringResource.CommunicationLoginPageTitle;
                    result.Param1Semantic = "Matrix-Code/mTan";
                    // Only the label of field 1 differs between the two questions. The semantic
                    // stays the same for both.
                    result.Property1Label = questionType == QuestionType.SmsTanAndNewPassword ? "mTAN / SMS TAN" : StringResource.MatrixCodeDialogView;
                    result.Param2Semantic = "New Password";
                    result.Property2Label = StringResource.NewPasswordDialogView;
                    result.Property2Type = MetaDataItemType.PasswordWithConfirm;
                    result.Property2Name = "pwdP2";
                    break;
                // Code questions keep field 1 as an unused placeholder and ask for the value in
                // field 2. This is why GetTanTask, GetCodeTask and GetTanResponseTask take the
                // code from Response2.
                case QuestionType.MatrixTan:
                case QuestionType.SmsTan:
                case QuestionType.StringList:
                case QuestionType.PhotoTan:
                    result.ParametersCount = 1;
                    result.PageName = "Login";
                    result.PageTitle = StringResource.CommunicationLoginPageTitle;
                    result.Param1Semantic = "[not used]";
                    result.Property1Label = "-";
                    // The contract's auth mode is checked before the question type when choosing
                    // the label. A token that is not connected and photo TAN both get the generic
                    // code label. Only the remaining modes distinguish string list, SMS TAN and
                    // matrix code.
                    if (contractAuthMode == AuthModeDTO.HwTokenNotConnected)
                    {
                        result.Param2Semantic = "Code/Response";
                        result.Property2Label = StringResource.CodeDialogText;
                    }
                    else if (contractAuthMode == AuthModeDTO.PhotoTan)
                    {
                        // For photo TAN the count drops to 0 while field 2 still gets a semantic
                        // and label. The image path is added later by the three-argument overload.
                        result.ParametersCount = 0;
                        result.Param2Semantic = "Code/Cronto App Response";
                        result.Property2Label = StringResource.CodeDialogText;
                    }
                    else
                    {
                        result.Param2Semantic = "Matrix-Code/mTan";
                        if (questionType == QuestionType.StringList)
                        {
                            result.Property2Label = StringResource.CodeDialogText;
                        }
                        else
                        {
                            result.Property2Label = questionType == QuestionType.SmsTan ? "mTAN / SMS TAN" : StringResource.MatrixCodeDialogView;
                        }
                    }
                    break;
                // Password-only asks in field 2 under pwdP2 and keeps field 1 as a placeholder, so
                // callers take the password from Response2.
                case QuestionType.Password:
                    result.ParametersCount = 1;
                    result.PageName = "Login";
                    result.PageTitle = StringResource.CommunicationLoginPageTitle;
                    result.Param1Semantic = "[not used]";
                    result.Property1Label = "-";
                    result.Param2Semantic = "Password";
                    result.Property2Label = StringResource.PasswordDialogView;
                    result.Property2Type = MetaDataItemType.PasswordWithoutConfirm;
                    result.Property2Name = "pwdP2";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Adds the photo TAN image to the layout. Only for PhotoTan does it record the image id
        /// and store the path resolved by the intra service in Property3Label; for other questions
        /// the result equals the two-argument overload. The async lookup is blocked on with Wait,
        /// so the calling thread waits for it. A lookup failure arrives wrapped in an
        /// AggregateException, which GetUserInputTask logs and rethrows.
        /// </summary>
        private DialogView GetDialogData(QuestionType questionType, AuthModeDTO contractAuthMode, Guid imageFileId)
        {
            var metaXchange = this.GetDialogData(questionType, contractAuthMode);

            if (questionType == QuestionType.PhotoTan)
            {
                metaXchange.ImageFileId = imageFileId;
                Task.Run(async () =>
                {
                    var filePath = await this.FtxIntraService.GetFilePath(imageFileId);
                    metaXchange.Property3Label = filePath;
                }).Wait();
            }

            return metaXchange;
        }

        /// <summary>
        /// Reads back fields 1 to 3 by the names the DialogView used to build the request. For each
        /// field it chooses the password or string lookup from that field's type. A string lookup
        /// that finds nothing leaves its response null. Example: for a Password question the
        /// password comes back in Response2 through the password lookup on pwdP2, while Response1
        /// and Response3 come from string lookups on txtP1 and txtP3.
        /// </summary>
        private DialogResponse GetDialogResponse(DialogView dialogData, MetaXchangeDTO mx)
        {
            DialogResponse result = new DialogResponse();

            // only first 3 properties are supported
            if (dialogData.Property1Type == MetaDataItemType.PasswordWithConfirm ||
                dialogData.Property1Type == MetaDataItemType.PasswordWithoutConfirm)
            {
                MetaDataPasswordDTO propertyValue = MetaXchangeConverter.GetMetaDataPasswordDTO(
                    mx.MetaPage.Items,
                    dialogData.Property1Name);

                result.Response1 = propertyValue.Data;
            }
            else
            {
                MetaDataStringDTO propertyValue = MetaXchangeConverter.GetMetaDataStringDTO(
                    mx.MetaPage.Items,
                    dialogData.Property1Name);

                if (propertyValue != null)
                {
                    result.Response1 = propertyValue.Data;
                }
            }
            if (dialogData.Property2Type == MetaDataItemType.PasswordWithConfirm ||
                dialogData.Property2Type == MetaDataItemType.PasswordWithoutConfirm)
            {
                MetaDataPasswordDTO propertyValue = MetaXchangeConverter.GetMetaDataPasswordDTO(
                    mx.MetaPage.Items,
                    dialogData.Property2Name);

                result.Response2 = propertyValue.Data;
            }
            else
            {
                MetaDataStringDTO propertyValue = MetaXchangeConverter.GetMetaDataStringDTO(
                    mx.MetaPage.Items,
                    dialogData.Property2Name);

                if (propertyValue != null)
                {
                    result.Response2 = propertyValue.Data;
                }
            }
            if (dialogData.Property3Type == MetaDataItemType.PasswordWithConfirm ||
                dialogData.Property3Type == MetaDataItemType.PasswordWithoutConfirm)
            {
                MetaDataPasswordDTO propertyValue = MetaXchangeConverter.GetMetaDataPasswordDTO(
                    mx.MetaPage.Items,
                    dialogData.Property3Name);

                result.Response3 = propertyValue.Data;
            }
            else
            {
                MetaDataStringDTO propertyValue = MetaXchangeConverter.GetMetaDataStringDTO(
                    mx.MetaPage.Items,
                    dialogData.Property3Name);

                if (propertyValue != null)
                {
                    result.Response3 = propertyValue.Data;
                }
            }

            return result;
        }

        #endregion

        #region Task Variants

        #region public methods

        /// <summary>
        /// Name of the choice item that the contract and token selection dialogs read back from the
        /// returned page to find the picked entry.
        /// </summary>
        private const string _CHOICE_PROPERTY_NAME = "ContractList";

        /// <summary>
        /// Injected dependencies set once in the constructor. The intra service exchanges pages
        /// with the user side, and the logger writes debug and fatal records.
        /// </summary>
        private readonly IFtxIntraService _ftxIntra;
		private readonly IFtxLogManager _ftxLogger;

        /// <summary>
        /// Asks only for what is still missing for a string-list login. The contract-number check
        /// runs last, so it wins. With number and password known, the question is StringList (code
        /// only). With the number known but the password blank, it is PasswordAndNextPos. With the
        /// number blank, it is ContractAndPasswordAndNextPos whatever the password. text4User is
        /// passed as the prompt text of the dialog.
        /// </summary>
        public async Task<UserCredentialResponse> GetUserAccountPasswordAndStringlistCodeTask(
            LogType logType,
            Int32 loginAttempt,
            string password,
            string text4User,
            ContractDetailDTO contractDetail,
            BatchLogDTO batchLog)
        {
            UserCredentialResponse result = null;

            try
            {
                // A contract number of "Empty" is replaced by an empty string on contractDetail
                // before the question is chosen, so it counts as blank below.
                if (contractDetail.Number == "Empty")
                {
                    contractDetail.Number = string.Empty;
                }

                QuestionType question = QuestionType.StringList;
                if (string.IsNullOrWhiteSpace(password))
                {
                    question = QuestionType.PasswordAndNextPos;
                }
                if (string.IsNullOrWhiteSpace(contractDetail.Number))
                {
                    question = QuestionType.ContractAndPasswordAndNextPos;
                }

                DialogResponse response = await this.GetUserInputTask(question, contractDetail, batchLog, text4User, Guid.Empty);
                result = new UserCredentialResponse();
                // The code comes from Response2 in the first two layouts and from Response3 when
                // field 1 holds the contract number. Values already known are passed through
                // unchanged.
                switch (question)
                {
                    case QuestionType.StringList:
                        result.ContractNumber = contractDetail.Number;
                        result.Password = password;
                        result.Code = response.Response2;
                        result.IsCanceled = response.IsCanceled;
                        break;
                    case QuestionType.PasswordAndNextPos:
                        result.ContractNumber = contractDetail.Number;
                        result.Password = response.Response1;
                        result.Code = response.Response2;
                        result.IsCanceled = response.IsCanceled;
                        break;
                    case QuestionType.ContractAndPasswordAndNextPos:
                        result.ContractNumber = response.Response1;
                        result.Password = response.Response2;
                        result.Code = response.Response3;
                        result.IsCanceled = response.IsCanceled;
                        break;
                }
            }
            catch (Exception xcp)
            {
                // Any failure, including a null contractDetail or an exception rethrown by
                // GetUserInputTask, is logged as fatal and not rethrown. The method then returns
                // null, so callers must check for it.
                ExceptionDispatchInfo edi = ExceptionDispatchInfo.Capture(xcp);
                if (edi != null && edi.SourceException != null)
                {
                    await this._ftxLogger.FatalExceptionTask(logType, edi.SourceException, "Exception in DialogManager.GetUserIdAndPasswordTask: ", batchLog);
                }
            }

            return result;
        }

        public async Task<UserCredentialResponse> GetUserIdAccountAndPasswordTask(
            LogType logType,
            Int32 loginAttempt,
            string lastLoginErrMsg,
            ContractDetailDTO contractDetail,
            BatchLogDTO batchLog)
        {
			UserCredentialResponse result = null;

			try 
			{
				if (contractDetail.Number == "Empty")
				{
                    contractDetail.Number = string.Empty;
				}

                // A known contract number narrows the dialog to password and user id. Otherwise
                // all three values are asked for.
                QuestionType question = string.IsNullOrEmpty(contractDetail.Number)
                                                          ? QuestionType.ContractAndPasswordAndUserId
                                                          : QuestionType.PasswordAndUserId;

				// After a failed attempt the prompt shows the attempt count and the last error.
				// Example: loginAttempt 2 formats the resource with 2 and lastLoginErrMsg, while 0
				// shows the plain contract-data text.
				string text4User = loginAttempt > 0
					                   ? string.Format(StringResource.EVVIZA_AskForPasswordAfter1stLogin, loginAttempt, lastLoginErrMsg)
					                   : StringResource.ContractDataInputText;

				DialogResponse response = await this.GetUserInputTask(question, contractDetail, batchLog, text4User, Guid.Empty);

				result = new UserCredentialResponse();
				switch (question)
				{
					case QuestionType.PasswordAndUserId:
						result.ContractNumber = contractDetail.Number;
						result.Password = response.Response1;
						result.UserId = response.Response2;
						result.IsCanceled = response.IsCanceled;
						break;
					case QuestionType.ContractAndPasswordAndUserId:
						result.ContractNumber = response.Response1;
						result.Password = response.Response2;
						result.UserId = response.Response3;
						result.IsCanceled = response.IsCanceled;
						break;
				}
			} 
			catch (Exception xcp)
			{
				// As in the string-list method, a failure is logged and the method returns null.
				ExceptionDispatchInfo edi = ExceptionDispatchInfo.Capture(xcp);
				if (edi != null && edi.SourceException != null) 
				{
                    await this._ftxLogger.FatalExceptionTask(logType, edi.SourceException, "Exception in DialogManager.GetUserIdAndPasswordTask: ", batchLog);
				}
			}

			return result;
        }

        public async Task<UserCredentialResponse> GetUserIdAndPasswordTask(
            LogType logType,
            Int32 loginAttempt,
            string lastLoginErrMsg,
            ContractDetailDTO contractDetail,
            BatchLogDTO batchLog)
        {
			UserCredentialResponse result = null;

			try 
			{
				if (contractDetail.Number == "Empty")
				{
                    contractDetail.Number = string.Empty;
                }

                // Here the contract number doubles as the user id. A known number asks for the
                // password only; otherwise contract number and password are requested.
                QuestionType question = string.IsNullOrEmpty(contractDetail.Number)
                                                          ? QuestionType.ContractAndPassword
                                                          : QuestionType.Password;

				string text4User = loginAttempt > 0
					                   ? string.Format(StringResource.EVVIZA_AskForPasswordAfter1stLogin, loginAttempt, lastLoginErrMsg)
					                   : StringResource.ContractDataInputText;

				DialogResponse response = await this.GetUserInputTask(question, contractDetail, batchLog, text4User, Guid.Empty);

				result = new UserCredentialResponse();
				// Both layouts put the password in field 2, so Password always comes from
				// Response2. Only the source of the user id differs.
				switch (question)
				{
					case QuestionType.Password:
						result.UserId = contractDetail.Number;
						result.Password = response.Response2;
						result.IsCanceled = response.IsCanceled;
						break;
					case QuestionType.ContractAndPassword:
						result.UserId = response.Response1;
						result.Password = response.Response2;
						result.IsCanceled = response.IsCanceled;
						break;
				}
			} 
			catch (Exception xcp)
			{
				// A failure is logged and the method returns null, as in the overloads above.
				ExceptionDispatchInfo edi = ExceptionDispatchInfo.Capture(xcp);
				if (edi != null && edi.SourceException != null) 
				{
                    await this._ftxLogger.FatalExceptionTask(logType, edi.SourceException, "Exception in DialogManager.GetUserIdAndPasswordTask: ", batchLog);
				}
			}

			return result;
        }

        /// <summary>
        /// Same dialog as the overload above, but the user id is passed in directly instead of
        /// being read from the contract. There is no try/catch, so exceptions from
        /// GetUserInputTask, already logged there, reach the caller. contractDetail must still be
        /// non-null and carry an AuthMethod.
        /// </summary>
        public async Task<UserCredentialResponse> GetUserIdAndPasswordTask(
            string userId,
            Int32 loginAttempt,
            string lastLoginErrMsg,
            ContractDetailDTO contractDetail,
            BatchLogDTO batchLog)
        {
            UserCredentialResponse result = null;

            // The literal "Empty" is treated as an empty user id, which switches to the dialog
            // that also asks for it.
            if (userId == "Empty")
            {
                userId = string.Empty;
            }

            QuestionType question = string.IsNullOrEmpty(userId)
                                        ? QuestionType.ContractAndPassword
                                        : QuestionType.Password;

            string text4User = loginAttempt > 0
                                   ? string.Format(StringResource.EVVIZA_AskForPasswordAfter1stLogin, loginAttempt, lastLoginErrMsg)
                                   : StringResource.ContractDataInputText;

            DialogResponse response = await this.GetUserInputTask(question, contractDetail, batchLog, text4User, Guid.Empty);

            result = new UserCredentialResponse();
            switch (question)
            {
                case QuestionType.Password:
                    result.UserId = userId;
                    result.Password = response.Response2;
                    result.IsCanceled = response.IsCanceled;
                    break;
                case QuestionType.ContractAndPassword:
                    result.UserId = response.Response1;
                    result.Password = response.Response2;
                    result.IsCanceled = response.IsCanceled;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the raw DialogResponse. The SMS TAN is in Response2, and IsCanceled marks a
        /// cancel.
        /// </summary>
        public async Task<DialogResponse> GetSmsTanTask(
            ContractDetailDTO contract,
            BatchLogDTO batchLog,
            string dialogText)
        {
            return await this.GetUserInputTask(
                QuestionType.SmsTan,
                contract,
                batchLog,
                dialogText,
                Guid.Empty);
        }

        /// <summary>
        /// Matrix TAN prompt reduced to a CodeResponse holding the field-2 value and the cancel
        /// flag. On cancel, Code is whatever Response2 holds, which the cancel path never sets.
        /// </summary>
        public async Task<CodeResponse> GetTanTask(
            ContractDetailDTO contract,
            BatchLogDTO batchLog,
            string dialogText)
        {
            var dialogResponse = await this.GetUserInputTask(
                QuestionType.MatrixTan,
                contract,
                batchLog,
                dialogText,
                Guid.Empty);

            return dialogResponse != null 
                       ? new CodeResponse { IsCanceled = dialogResponse.IsCanceled, Code = dialogResponse.Response2 } 
                       : null;
        }

        /// <summary>
        /// Code is taken from Response2 whatever the question, so questionType should be one whose
        /// layout puts the answer in field 2.
        /// </summary>
        public async Task<CodeResponse> GetTanTask(
            QuestionType questionType,
            ContractDetailDTO contract,
            BatchLogDTO batchLog,
            string dialogText)
        {
            var dialogResponse = await this.GetUserInputTask(
                questionType,
                contract,
                batchLog,
                dialogText,
                Guid.Empty);

            return dialogResponse != null
                       ? new CodeResponse { IsCanceled = dialogResponse.IsCanceled, Code = dialogResponse.Response2 }
                       : null;
        }

        /// <summary>
        /// Raw response for any question type, for callers that need fields other than field 2.
        /// </summary>
        public async Task<DialogResponse> GetChallengeResponse(
            QuestionType questionType, 
            ContractDetailDTO contract,
            BatchLogDTO batchLog,
            string dialogText)
        {
            return await this.GetUserInputTask(
                questionType, 
                contract,
                batchLog,
                dialogText,
                Guid.Empty);
        }

        /// <summary>
        /// The only public method that forwards an image id. The id takes effect only when
        /// questionType is PhotoTan, where the dialog also carries the image path.
        /// </summary>
        public async Task<CodeResponse> GetCodeTask(
            QuestionType questionType,
            ContractDetailDTO contract,
            BatchLogDTO batchLog,
            string dialogText,
            Guid imageFileId)
        {
            var dialogResponse = await this.GetUserInputTask(
                 questionType,
                 contract,
                 batchLog,
                 dialogText,
                 imageFileId);

            return dialogResponse != null
                       ? new CodeResponse { IsCanceled = dialogResponse.IsCanceled, Code = dialogResponse.Response2 }
                       : null;
        }

        /// <summary>
        /// Same request and mapping as the first GetTanTask overload.
        /// </summary>
        public async Task<CodeResponse> GetTanResponseTask(
            ContractDetailDTO contract, 
            BatchLogDTO batchLog, 
            string dialogText)
        {
            var dialogResponse = await this.GetUserInputTask(
                QuestionType.MatrixTan,
                contract,
                batchLog,
                dialogText,
                Guid.Empty);

            return dialogResponse != null
                       ? new CodeResponse { IsCanceled = dialogResponse.IsCanceled, Code = dialogResponse.Response2 }
                       : null;            
        }

        /// <summary>
        /// The code is read from Response1 and the new password from Response2. This matches the
        /// SmsTanAndNewPassword and MatrixAndNewPassword dialogs, where field 1 is the code and field 2
        /// is the new password.
        /// </summary>
        public async Task<NewPasswordResponse> GetNewPasswordTask(
            QuestionType questionType, 
            ContractDetailDTO contract,
            BatchLogDTO batchLog, 
            string dialogText)
        {
            var dialogResponse = await this.GetUserInputTask(
                questionType, 
                contract,
                batchLog, 
                dialogText,
                Guid.Empty);

            // A canceled dialog returns IsCanceled true with Code and NewPassword taken from
            // responses that the cancel path leaves unset.
            return dialogResponse != null
                       ? new NewPasswordResponse { IsCanceled = dialogResponse.IsCanceled, Code = dialogResponse.Response1, NewPassword = dialogResponse.Response2 }
                       : null;
        }

        /// <summary>
        /// Asks with the Password layout and returns field 2. A cancel yields Response2 unset
        /// rather than string.Empty, because string.Empty is returned only when no DialogResponse
        /// comes back.
        /// </summary>
        public async Task<string> GetNewPasswordTask(
            ContractDetailDTO contract,
            BatchLogDTO batchLog,
            string dialogText)
        {
            var dialogResponse = await this.GetUserInputTask(
                QuestionType.Password,
                contract, 
                batchLog, 
                dialogText,
                Guid.Empty);

            return dialogResponse != null ? dialogResponse.Response2 : string.Empty;
        }

        /// <summary>
        /// Lets the user pick one contract collection. The list becomes a choice page, the pressed
        /// button decides between cancel and selection, and the picked item's Guid key is decoded
        /// with GetIndex into a list position.
        /// </summary>
        public async Task<ContractCollection> SelectContractCollectionTask(
            ContractDetailDTO contract, 
            BatchLogDTO batchLog,
            List<ContractCollection> contracts)
        {
            // An empty list is rejected with ArgumentNullException just like a null one. Each
            // rejection is logged before the throw.
            if (contracts == null || contracts.Count == 0)
            {
                await this._ftxLogger.FatalTask(LogType.LogByBatchLogId, "Exception in SelectContractCollectionTask: Parameter of type List<ContractCollection> is mandatory!");
                throw new ArgumentNullException("contracts");
            }

            if (contract == null)
            {
                await this._ftxLogger.FatalTask(LogType.LogByBatchLogId, "Exception in SelectContractCollectionTask: Parameter of type ContractDetailDTO is mandatory!");
                throw new ArgumentNullException("contract");
            }

            if (batchLog == null)
            {
                await this._ftxLogger.FatalTask(LogType.LogByBatchLogId, "Exception in SelectContractCollectionTask: Parameter of type BatchLogDTO is mandatory!");
                throw new ArgumentNullException("batchLog");
            }

            string guid = Guid.NewGuid().ToString();
            ContractCollection result = null;
            ExceptionDispatchInfo edi = null;

            try
            {
                MetaXchangeDTO metaRequest = MetaXchangeConverter.GetMetaXchange(contracts);

                MetaXchangeDTO metaResponse = await this.GetUserInputByFtxIntraTask(
                    metaRequest,
                    batchLog);

                // Cancel is detected by comparing with the cancel key of the request that was
                // sent, and a missing button also counts as no choice; in both cases the result
                // stays null. Example: a key that decodes to 1 returns contracts[1]. A negative
                // index leaves null, while an index past the end throws, and the catch below logs
                // and rethrows it.
                if (metaResponse.Buttons.Data != null && metaResponse.Buttons.Data.Key != metaRequest.Buttons.Cancel.Key)
                {
                    MetaDataChoiceDTO md = MetaXchangeConverter.GetMetaDataChoiceDto(metaResponse.MetaPage.Items, _CHOICE_PROPERTY_NAME);
                    if (md != null)
                    {
                        if (md.Data != null)
                        {
                            Int16 index = GetIndex(md.Data.Key);
                            if (index >= 0)
                            {
                                result = contracts[index];
                            }
                        }
                    }
                }
            }
			catch (Exception xcp)
			{
                // The failure is logged, then rethrown through ExceptionDispatchInfo, which keeps
                // the original stack trace.
                edi = ExceptionDispatchInfo.Capture(xcp);
                if (edi != null)
                {
                    await this._ftxLogger.FatalExceptionTask(LogType.LogByBatchLogId, edi.SourceException, "Exception in SelectContractCollection: ");
                    edi.Throw();
                }
            }

            // The exit log records the selected index and value, or empty strings when nothing was
            // chosen.
            await this._ftxLogger.DebugTask(LogType.LogByBatchLogId, "Exit SelectContractCollection ContractCollection.Index = \"{0}\" ContractCollection.Value = \"{1}\"", result != null ? result.Index.ToString() : String.Empty, result != null ? result.Value : String.Empty);
            return result;
        }

        /// <summary>
        /// Token counterpart of SelectContractCollectionTask with the same decoding. It validates
        /// nothing. batchLog and contract are dereferenced for the entry log before the try block,
        /// so a null for either throws NullReferenceException without a fatal log entry.
        /// </summary>
        public async Task<Token> SelectTokenTask(
            ContractDetailDTO contract, 
            BatchLogDTO batchLog,
            List<Token> tokenList)
        {
            // The per-call guid ties together the entry, failure and exit log lines of one
            // selection.
            Guid guid = Guid.NewGuid();
            await this._ftxLogger.DebugTask(LogType.LogByBatchLogId, "LogGuid = \"{0}\" Entered SelectToken: BatchLogDTO.Id = \"{1}\" ContractDetailDTO.Id = \"{2}\"", guid.ToString(), batchLog.Id, contract.Id);

            Token result = null;
            ExceptionDispatchInfo edi = null;

            try
            {
                MetaXchangeDTO metaRequest = MetaXchangeConverter.GetMetaXchange(tokenList);
                MetaXchangeDTO metaResponse = await this.GetUserInputByFtxIntraTask(
                    metaRequest,
                    batchLog);

                if (metaResponse.Buttons.Data != null && metaResponse.Buttons.Data.Key != metaRequest.Buttons.Cancel.Key)
                {
                    MetaDataChoiceDTO md = MetaXchangeConverter.GetMetaDataChoiceDto(metaResponse.MetaPage.Items, _CHOICE_PROPERTY_NAME);
                    if (md != null)
                    {
                        if (md.Data != null)
                        {
                            // Same index rules as the contract selection: negative means no
                            // choice, and past the end throws into the catch below.
                            Int16 index = GetIndex(md.Data.Key);
                            if (index >= 0)
                            {
                                result = tokenList[index];
                            }
                            
                        }
                    }
                }
            }
            catch (Exception xcp)
            {
                edi = ExceptionDispatchInfo.Capture(xcp);
                if (edi != null)
                {
                    await this._ftxLogger.FatalExceptionTask(LogType.LogByBatchLogId, edi.SourceException, "LogGuid = \"{0}\" Exception in SelectToken: ", guid.ToString());
                    edi.Throw();
                }
            }

            await this._ftxLogger.DebugTask(LogType.LogByBatchLogId, "LogGuid = \"{0}\" Exit SelectToken:  Token.Index = \"{1}\" Token.Type = \"{2}\" Token.Value = \"{3}\"", guid.ToString(), result != null ? result.Index.ToString() : String.Empty, result != null ? result.Type : String.Empty, result != null ? result.Value : String.Empty);
            return result;
        }

        /// <summary>
        /// Shows a confirmation page built from title and text. The answer is true only when a
        /// button came back and it is not the cancel key, so a page closed without a button reads
        /// as false.
        /// </summary>
        public async Task<bool> GetConfirmationTask(BatchLogDTO batchLog, string title, string text)
        {
            if (batchLog == null)
            {
                await this._ftxLogger.FatalTask(LogType.LogByBatchLogId, "Exception in GetConfirmationTask: Parameter of type BatchLogDTO is mandatory!");
                throw new ArgumentNullException("batchLog");
            }

            Guid guid = Guid.NewGuid();
            String ctx = guid.ToString();
            await this._ftxLogger.DebugTask(LogType.LogByBatchLogId, "LogGuid = \"{0}\" Entered GetConfirmationTask: BatchLogDTO.Id = \"{1}\"", ctx, batchLog.Id);

            Boolean result = false;
            ExceptionDispatchInfo edi = null;

            try
            {
                MetaXchangeDTO metaRequest = MetaXchangeConverter.GetConfirmationMetaXchange(title, text);
                MetaXchangeDTO metaResponse = await this.GetUserInputByFtxIntraTask(
                    metaRequest,
                    batchLog);

                // Unlike the selection methods, this check uses the shared cancel constant rather
                // than the request's own cancel button key.
                result = metaResponse.Buttons.Data != null && metaResponse.Buttons.Data.Key != MetaXchangeConverter.BUTTON_CANCEL_KEY;
            }
            catch (Exception xcp)
            {
                edi = ExceptionDispatchInfo.Capture(xcp);
                if (edi != null)
                {
                    await this._ftxLogger.FatalExceptionTask(LogType.LogByBatchLogId, edi.SourceException, "LogGuid = \"{0}\" Exception in GetConfirmationTask: ", ctx);
                    edi.Throw();
                }
            }

            await this._ftxLogger.DebugTask(LogType.LogByBatchLogId, "LogGuid = \"{0}\" Exit GetConfirmationTask", ctx);

            return result;
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Central question path: it validates its inputs, builds the DialogView from the question
        /// and the contract's auth type, sends it, and converts the answer. A missing button or the
        /// cancel key produces a DialogResponse with only IsCanceled set. Any other button reads
        /// all three fields. partnerMessage is the prompt text handed to GetMetaXchange.
        /// </summary>
        private async Task<DialogResponse> GetUserInputTask(
            QuestionType questionType,
            ContractDetailDTO contract,
            BatchLogDTO batchLog,
            string partnerMessage,
            Guid imageFileId)
        {
            if (contract == null)
            {
                await this._ftxLogger.FatalTask(LogType.LogByBatchLogId, "Exception in GetUserInputTask: Parameter of type ContractDetailDTO is mandatory!");
                throw new ArgumentNullException("contract");
            }

            if (batchLog == null)
            {
                await this._ftxLogger.FatalTask(LogType.LogByBatchLogId, "Exception in GetUserInputTask: Parameter of type BatchLogDTO is mandatory!");
                throw new ArgumentNullException("batchLog");
            }

            // AuthMethod is required because its Type selects labels and the field count in
            // GetDialogData.
            if (contract.AuthMethod == null)
            {
                await this._ftxLogger.FatalTask(LogType.LogByBatchLogId, "Exception in GetUserInputTask: Parameter of type AuthenticationMethodDTO is mandatory!");
                throw new ArgumentNullException();
            }

            await this._ftxLogger.DebugTask(
                LogType.LogByBatchLogId, 
                "Entered GetUserInputTask: BatchLogDTO.Id = \"{0}\" ContractDetailDTO.Id = \"{1}\" AuthModeDTO = \"{2}\" AuthenticationType = \"{3}\"",
                batchLog.Id, 
                contract.Id, 
                contract.AuthMethod != null ? contract.AuthMethod.Type.ToString() : string.Empty, 
                questionType);

			ExceptionDispatchInfo edi = null;
			DialogResponse result = null;
			
			try
			{
			    // Only PhotoTan takes the overload that resolves the image path, so imageFileId is
			    // ignored for every other question.
			    DialogView dialogView = questionType == QuestionType.PhotoTan
			                                ? this.GetDialogData(questionType, contract.AuthMethod.Type, imageFileId)
			                                : this.GetDialogData(questionType, contract.AuthMethod.Type);

			    // The same dialogView instance that builds the request is later used to read the
			    // answer, which keeps field names and types paired.
			    MetaXchangeDTO xchangeResponse = await this.GetUserInputByFtxIntraTask(
				    MetaXchangeConverter.GetMetaXchange(
				    	questionType,
				    	dialogView,
				    	partnerMessage),
				    batchLog);

			    if (xchangeResponse.Buttons.Data == null || xchangeResponse.Buttons.Data.Key == MetaXchangeConverter.BUTTON_CANCEL_KEY)
			    {
			    	result = new DialogResponse { IsCanceled = true };
			    }
			    else
			    {
			    	result = this.GetDialogResponse(dialogView, xchangeResponse);
			    }
			}
			catch (Exception xcp)
			{
				// The failure is logged as fatal and rethrown with its original stack trace, so
				// callers see the first exception unchanged.
				edi = ExceptionDispatchInfo.Capture(xcp);
				if (edi != null)
				{
					await this._ftxLogger.FatalExceptionTask(LogType.LogByBatchLogId, edi.SourceException, "Exception in GetUserInputTask: ");
					edi.Throw();
				}
			}

			await this._ftxLogger.DebugTask(LogType.LogByBatchLogId, "Exit GetUserInputTask");

			return result;
		}

        /// <summary>
        /// Sends debug output through the given EvvizaNet manager when one is supplied, and otherwise
        /// through the instance logger.
        /// </summary>
        private async Task _threadSafeLog(Jobs.EvvizaNet.EvvizaNetDialogManager safeLogger, LogType logType, string message, params object[] args)
        {
            if (safeLogger == null)
            {
                await this._ftxLogger.DebugTask(logType, message, args);
            }
            else
            {
                await safeLogger.ThreadSafeLog(logType, message, args);
            }            
        }

        /// <summary>
        /// Exchanges the user interaction via the intra service.
        /// </summary>
        /// <param name="metaXchangeRequest"></param>
        /// <param name="batchLog"></param>
        /// <param name="safeLogging"></param>
        /// <returns></returns>
        public async Task<MetaXchangeDTO> GetUserInputByFtxIntraTask(
            MetaXchangeDTO metaXchangeRequest,
            BatchLogDTO batchLog,
            Jobs.EvvizaNet.EvvizaNetDialogManager safeLogging = null)
        {
            // batchLog must be non-null, because only its Id is passed on.
            return await this.GetUserInputByFtxIntraTask(metaXchangeRequest, batchLog.Id, safeLogging);
        }

        /// <summary>
        /// Exchanges the user interaction via the intra service.
        /// </summary>
        /// <param name="metaXchangeRequest"></param>
        /// <param name="batchLogId"></param>
        /// <param name="safeLogging"></param>
        /// <returns></returns>
        public async Task<MetaXchangeDTO> GetUserInputByFtxIntraTask(
            MetaXchangeDTO metaXchangeRequest,
            Guid batchLogId,
            Jobs.EvvizaNet.EvvizaNetDialogManager safeLogging = null)
        {
            //log guid-Id
            Guid guid = Guid.NewGuid();
            string ctx = guid.ToString();

            //Global namespace identifier passed along with the user input request
            string globalsysObjName = @"Global\" + batchLogId.ToString() + Guid.NewGuid().ToString();

            ExceptionDispatchInfo edi = null;
            MetaXchangeDTO result = null;

            try
            {
                await this._ftxLogger.DebugTask(LogType.LogByBatchLogId, "BatchLogDTO.Id = \"{0}\" Call FtxIntraService.NeedUserInput", batchLogId);

                // Posts the page and buttons for this batch log together with a name formed from
                // the Global\ prefix, the batch log id and a fresh Guid with no separator, so each
                // request gets a distinct name. The answer is then fetched with GetUserInput under
                // the same batch log id, after the request has been posted.
                await this.FtxIntraService.NeedUserInput(batchLogId,
                                                         metaXchangeRequest.MetaPage,
                                                         metaXchangeRequest.Buttons,
                                                         globalsysObjName);

                await this._ftxLogger.DebugTask(LogType.LogByBatchLogId, "BatchLogDTO.Id = \"{0}\" Call FtxIntraService.GetUserInput", batchLogId);

                MetaXchangeDTO response = null;

                response =  await this.FtxIntraService.GetUserInput(batchLogId);                

                result = response;
            }
            catch (Exception xcp)
            {
                edi = ExceptionDispatchInfo.Capture(xcp);
                if (edi != null)
                {
                    await this._ftxLogger.FatalExceptionTask(LogType.LogByBatchLogId, edi.SourceException, "Exception in GetUserInputByFtxIntraTask: ");
                    edi.Throw();
                }
            }

            //ensure that non results cannot pop up for the web
            if (result == null)
            {
                // A null answer is turned into an exception here, so this method never returns
                // null and callers may dereference the returned DTO.
                await this._ftxLogger.FatalTask(LogType.LogByBatchLogId, "Exception in GetUserInputByFtxIntraTask: No user input received!");
                throw new Exception("No user input received!");
            }

            // A cancel or a missing button is only logged here. Each caller makes its own cancel
            // check against the returned buttons.
            if (result.Buttons.Data == null || result.Buttons.Data.Key == MetaXchangeConverter.BUTTON_CANCEL_KEY)
            {
                await this._ftxLogger.DebugTask(LogType.LogByBatchLogId, "The dialog was either canceled or forcebly closed by a background thread");
            }
            else
            {
                await this._ftxLogger.DebugTask(LogType.LogByBatchLogId, "User input received!");
            }            

            return result;
        }

        #endregion

        #endregion        
    }
}
