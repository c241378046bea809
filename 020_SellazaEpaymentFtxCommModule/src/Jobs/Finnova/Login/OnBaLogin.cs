/*
 * Logs a user into the bank's online banking server in two HTTP POST steps, with TAN prompting,
 * photoTAN support, password-change dialogs, SMS resend and logout. LoginTask builds a
 * LoginContext, DoStep1Task sends the password with a certificate-derived value and copies the
 * returned challenge, token type and password age into that context, GetCodeTask shows the
 * challenge and reads the TAN from the batch log item, and LoginStep2Task sends that TAN back.
 * Each Post2Bank* method wraps an XML element in a TARGET_REQUEST form field, posts it through
 * _ftxIntra.PostTask and Base64-decodes the response body, which a matching Get*Response method
 * parses. All requests except step 2 embed the bank's ini file, loaded from the database by bank
 * id and Base64-encoded. LoginContext is the state carried between the steps; the ini lookup,
 * certificate and contract number come from instance members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.Crypto;
using Sellaza.Epayment.Util.DataConvert;
using Sellaza.Epayment.Ftx.CommModule.Common.Net;
using ZalviRia.ServiceContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.Data.Setting;
using OnBaFramework.Core.Util.Serializer;
using OnBaFramework.Core.Util.Standard;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using OnBaFramework.Core.Util.Zip.ZLib;
using BaseEntity = Sellaza.Epayment.Common.DataContracts.BaseEntity;
using Sellaza.Epayment.Ftx.CommModule.Protocols.Finnova;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.Login
{
    /// <summary>
    /// Login  for bank: OnBa
    /// </summary>
    public class OnBaLogin : LoginBase
    {
        #region Login for OnBa

        /// <summary>
        /// handle login for ONBA bank
        /// </summary>
        /// <param name="password"></param>
        /// <param name="contractNumber"></param>
        /// <param name="clientNumber"></param>
        /// <returns></returns>
        public async Task<LoginResult> LoginTask(string logGuid, string password, ContractDetailDTO contractDetailDto, BatchLogDTO batchLogDto,
            BatchLogItemDTO batchLogItem, FileInfoDTO certInfo, string certPassword)
        {
            // The context is filled from the arguments here; DoStep1Task later adds Status,
            // Challenge, TokenType, PwdMaxAge, ChallengeId and StrlDate, which the TAN and
            // password helpers then read.
            LoginContext context = new LoginContext()
            {
                MaxRetry = 3,
                ContractDetail = contractDetailDto,
                BatchLogDto = batchLogDto, BatchLogItem = batchLogItem, Password = password,
                CertInfo = certInfo, CertPassword = certPassword
            };

            // The order is required: step 1 must run first because it stores the challenge and
            // token type that GetCodeTask reads, and step 2 sends the TAN that GetCodeTask reads
            // from the batch log item.
            try
            {
                //Step - 1
                await DoStep1Task(logGuid, context);

                //Step - 2
                await GetCodeTask(logGuid, context);
                // The token response sent to the bank is context.BatchLogItem.Value, the same
                // field GetCodeTask read as the TAN; a nonzero ResultCode becomes an
                // FtxErrorException carrying the bank's description text.
                LoginStep2Response step2Response = await this.LoginStep2Task(logGuid, context.BatchLogItem.Value);
                if (step2Response.Result.ResultCode != 0)
                {
                    throw new FtxErrorException(step2Response.Result.ResultDescription);
                }

                // Success is reported with context.ContractNumber as the client number, result
                // code 0 and an empty description; step 1 and step 2 failures never reach this
                // point because they throw.
                LoginResult result = new LoginResult()
                {
                    ClientNumber = context.ContractNumber,
                    Result = new Result() { ResultCode = 0, ResultDescription = "" }
                };

                return result;
            }
            catch (FtxErrorException fex)
            {
                // Only FtxErrorException is caught here and it is thrown again; exceptions of any
                // other type leave the method unchanged through the try block.
                throw fex;
            }
        }

        /// <summary>
        /// Gets the TAN for the current challenge, converts the challenge with it, and then opens
        /// the batch entry screen, shows the question dialog matching the token type, and closes
        /// the screen again; the open and close sends bracket the dialog.
        /// </summary>
        private async Task GetCodeTask(String logGuid, LoginContext context)
        {
            String challenge = context.Challenge;
            // The token type from step 1 decides both switches below; any value that
            // GetQuestionType does not map to PhotoTan takes the matrix/default path.
            QuestionType qType = GetQuestionType(context.TokenType);
            String tan = String.Empty;

            switch (qType)
            {
                // For photoTAN the challenge is stored as a file record first, so that its
                // generated id can be handed to the plugin together with the raw challenge.
                case QuestionType.PhotoTan:
                    Guid fileId = await CreatePhotoTanFileTask(challenge, context.ContractDetail, context.BatchLogItem);
                    // The executor runs the "photoTAN" plugin job with the file id and the
                    // challenge as input parameters; it is awaited so the TAN is read only after
                    // the plugin call has finished.
                    IExecutor executor = new Executor();
                    var argument = new ComExecuteArguments
                    {
                        CallerId = logGuid,
                        Version = "1.0.1.27",
                        ExecuteDTO = new ComExecuteDTO
                        {
                            JobType = FtxJobClass.APPS_PLUGINS,
                            Caption = "photoTAN",
                            InParams = new string[] {
                                fileId.ToString(),
                                context.Challenge
                            },
                        }
                    };
                    await executor.ExecuteTask(argument);
                    // After the plugin call the TAN is taken from the batch log item's Value, the
                    // same place the matrix/default branch reads it from.
                    tan = context.BatchLogItem.Value;
                    break;
                case QuestionType.MatrixTan:
                default:
                    tan = context.BatchLogItem.Value;
                    break;
            }

            // With no TAN the challenge stays unconverted and According is set to Account.NONOT;
            // otherwise ConvertToChallengeCode combines the original challenge with the TAN, and
            // that converted value is what the dialog below displays.
            if (string.IsNullOrEmpty(tan))
            {
                FtxLogInfo(logGuid, "Enter STL CODE step - response is empty,  use challenge value | {0}", challenge);
                According = Account.NONOT;
            }
            else
            {
                // convert the code to challenge code
                challenge = ConvertToChallengeCode(context.Challenge, tan);
                // Only the converted challenge is logged on this path; the raw TAN itself is not
                // written to the log here.
                FtxLogInfo(logGuid, "Enter TAN step - challenge code is | {0}", challenge);
            }

            // Open up global screen
            InteractionData dlg = new InteractionDataDialog(new Dialog()
            {
                Title = "BatchEntryScreen",
                Caption = context.BatchLogItem.Description
            });
            // The dialog object is sent once here to open the screen and again at the end with
            // Context set to 2; both sends must use this same instance so the second one refers to
            // the screen opened here.
            await InteractionTask(new InteractionRequest()
            {
                InteractionType = FtxInteractionType.MESSAGE_EXCHANGE,
                ExportDatas = new List<FtxInteractionData>()
                {
                    dlg
                }
            });

            // Execute question dialog
            switch (qType)
            {
                // The photoTAN dialog receives the raw TAN, the converted challenge as "Login
                // Code" text, and an image path built from the application base directory plus the
                // file name PhotoTan.jpg.
                case QuestionType.PhotoTan:
                    await _dialogManager.ShowDialogForPhotoTanTask(new PhotoTanDialogExtendedContext()
                    {
                        QuestionType = qType,
                        TanCode = tan,
                        LogGuid = logGuid,
                        Viewer = PhotoTanHelper.LoadPhotoTanView(),
                        DialogText = string.Format("Login Code: {0}", challenge),
                        PhotoTanPath = AppDomain.CurrentDomain.BaseDirectory + "PhotoTan.jpg"
                    });
                    break;
                case QuestionType.MatrixTan:
                default:
                    // The matrix/default dialog is a message dialog whose question is bound to
                    // dlg.SelfId, so it shows inside the screen opened above; the preset data
                    // answers the yes/cancel input with CANCEL and sets the abort type, and the
                    // menu item uses the batch log id for both header and log.
                    await _dialogManager.ShowDialogTask(new DialogContext()
                    {
                        FtxDatas = new List<FtxInteractionData>()
                    {
                        new FtxInteractionData() {Key = FtxInteractionDataType.INPUT_YESORCANCEL, ProcessedValue = "CANCEL"},
                        new FtxInteractionData() {Key = FtxInteractionDataType.INPUT_ABORTTYPE, ProcessedValue = "5"}
                    },
                        CommId = this.CommId,
                        BatchLogDto = context.BatchLogDto,
                        Questions = new List<Question>()
                    {
                        new Question(
                            "Finnova Login", FtxDataType.STRING, dlg.SelfId, DialogName.MESSAGE_DIALOG, "Login",
                            languageCode: context.BatchLogItem.LanguageCode)
                    },
                        Menu = new BatchLogItemDTO()
                        {
                            Caption = "Login menu",
                            Convertable = 'N',
                            Description = "User login",
                            Value = string.Empty,
                            BatchLogHeaderId = context.BatchLogDto.Id,
                            BatchLogId = context.BatchLogDto.Id,
                            Position = PositionType.Middle,
                            Rowid = "1",
                            PictFilePath = "Resources/Banks/OnBa/BankIcons/logo_finnova_onbank.gif",
                            Types = new MenuType() { ActionType = 'D', DataType = 'L' },
                            DescType = TextType.Button,
                            DialogType = DIALOGTYPE.MESSAGE
                        },
                    });
                    break;
            }

            // Close up global screen
            (dlg as InteractionDataDialog).Context = 2;
            // Runs after either dialog has returned, sending the same dialog object with Context 2
            // as a MESSAGE_EXCHANGE to close the screen.
            await InteractionTask(new InteractionRequest()
            {
                InteractionType = FtxInteractionType.MESSAGE_EXCHANGE,
                ExportDatas = new List<FtxInteractionData>()
                {
                    dlg
                }
            });
        }

        #region PhotoTAN methods

        /// <summary>
        /// read the file of photoTAN
        /// </summary>
        /// <param name="challenge"></param>
        /// <param name="contract"></param>
        /// <param name="batchLogItem"></param>
        /// <returns></returns>
        private async Task<Guid> CreatePhotoTanFileTask(String challenge, ContractDetailDTO contract, BatchLogItemDTO batchLogItem)
        {
            // Builds a file record whose content is the challenge string turned into bytes, marked
            // as a Base64-encoded jpg from the batch configuration and linked to the item's batch
            // config and batch log.
            FileInfoDTO fi = new FileInfoDTO();
            fi.FileContent = FileUtil.ToByteArray(challenge);
            // The id is generated locally, before the insert, and is the value the caller gets
            // back to pass to the photoTAN plugin.
            fi.Id = FileUtil.GenerateFiledId();
            fi.FileName = "PhotoTan.jpg";
            fi.Datatype = DataTypeString.STRING;
            fi.Extension = "jpg";
            fi.EncodingType = FileEncodeType.BASE64;
            fi.OrgFileSource = FileSource.BATCONFIG;
            fi.ImportExportStatus = FileHandleStatus.CREATED;
            fi.MachineId = 1;
            fi.BatConfigId = batchLogItem.BatchConfigId;
            fi.OrgPath = "C:/Temp/PhotoTan.jpg";
            fi.BatchId = batchLogItem.BatchLogId;
            fi.Value = "";
            // Size is set from the challenge string's character count, not from the length of the
            // byte array stored in FileContent.
            fi.Size = challenge.Length;
            // The remote path is set equal to the original path, so both point to the same fixed
            // file location.
            fi.AtRemotePath = fi.OrgPath;

            // The insert is sent with NeedReturn false, so nothing is read back from the database;
            // the method relies only on the id it assigned itself.
            await DBManagerTask(new DBManipulateRequest()
            {
                NeedReturn = false,
                Arguments = new DBManipulateArguments()
                {
                    Action = DBAction.InsertFile,
                    FileDatas = new List<FileInfoDTO>() { fi }
                }
            });

            return fi.Id;
        }
        #endregion


        /// <summary>
        /// do sign for finnova's challenge with certificate SSL
        /// </summary>
        /// <param name="logGuid"></param>
        /// <param name="certFileId"></param>
        /// <param name="certPwd"></param>
        /// <param name="challenge"></param>
        /// <returns></returns>
        private async Task<String> SignFinnovaChallengeTask(string logGuid, Guid certFileId, string certPwd, String challenge)
        {
            // Two in-memory streams are created for the key and certificate bytes; a
            // GetFileContent request is sent for the certificate file id, then
            // RSACrypto.SignWithCertificate is given the byte arrays both streams hold at that
            // point, the certificate password and the challenge, and the signature is returned
            // Base64-encoded.
            using (MemoryStream privateKeyStream = new MemoryStream())
            using (MemoryStream certStream = new MemoryStream())
            {
                // get private key content
                await DBManagerTask(new DBManipulateRequest()
                {
                    NeedReturn = false,
                    Arguments = new DBManipulateArguments()
                    {
                        Action = DBAction.GetFileContent,
                        FileDatas = new List<FileInfoDTO>()
                        {
                            new FileInfoDTO()
                            {
                                // The file to read is selected by certFileId; FileContent in the
                                // request is set to the key stream's bytes as they are when the
                                // request object is built.
                                Id = certFileId,
                                FileContent = privateKeyStream.ToArray()
                            }
                        }
                    }
                });

                // get encrypted bytes
                var signedData = RSACrypto.SignWithCertificate(privateKeyStream.ToArray(), certStream.ToArray(), certPwd, challenge);

                // get signature data in base64 format
                return Convert.ToBase64String(signedData);
            }
            
        }

        /// <summary>
        /// handle response code
        /// </summary>
        /// <param name="logGuid"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private async Task HandleResponseCode(String logGuid, LoginContext context)
        {
            // when the code is expire, resend the sms
            if (context.Status.StartsWith("I0001"))
            {
                // A status beginning with I0001 ends the login with an exception, so the whole
                // flow must be started again to obtain a fresh challenge; the checks use
                // StartsWith, so trailing text after the code is ignored.
                throw new FtxErrorException("Allow to re-start with new password and gets new challenge");
            }
            else if (context.Status.StartsWith("I1001"))
            {
                // For I1001 the user is asked for a new password through a password dialog bound
                // to the batch log item; Cancel throws, and OK reads the entered text from
                // context.BatchLogDto.InputResult and sends it through ChangePassword.
                bool changeResult;
                DialogResult clickRet;
                String newPassword;

                // user clicks dialog window's cancel button
                clickRet = await _dialogManager.ShowDialogTask(new DialogContext()
                {
                    FtxDatas = new List<FtxInteractionData>(),
                    CommId = this.CommId,
                    BatchLogDto = context.BatchLogDto,
                    Questions = new List<Question>()
                    {
                        new Question("Change password", FtxDataType.STRING, context.BatchLogItem.SelfId, DialogName.PASSWORD_DIALOG, context.BatchLogItem.Caption,
                            languageCode: context.BatchLogItem.LanguageCode)
                    },
                    Menu = context.BatchLogItem
                });
                // A dialog result other than CANCEL or OK falls through both checks, leaving the
                // password unchanged and returning normally.
                if (clickRet == DialogResult.CANCEL)
                    throw new FtxErrorException("User cancels");

                if (clickRet == DialogResult.OK)
                {
                    newPassword = context.BatchLogDto.InputResult;
                    changeResult = this.ChangePassword(logGuid, newPassword);

                    // In this branch whether context.Password is replaced depends only on
                    // PwdMaxAge: any value except "nolimit" stores the new password, regardless of
                    // what ChangePassword returned.
                    if (context.PwdMaxAge != "nolimit")
                    {
                        FtxLogInfo(logGuid, "password change is succeeded");

                        context.Password = newPassword;
                    }
                    else
                    {
                        FtxLogInfo(logGuid, "password expiry status is {0}, stop changing password", context.PwdMaxAge);
                    }
                }
            }

            else if (context.Status.StartsWith("I1002"))
            {
                // For I1002 the same dialog flow is used with the caption "Current password", but
                // ChangePassword is called only when PwdMaxAge is not "nolimit", and
                // context.Password is replaced only when it returns true. Status values that match
                // none of the three prefixes leave the method without any action.
                bool changeResult;
                DialogResult clickRet;

                // user clicks the cancel button
                clickRet = await _dialogManager.ShowDialogTask(new DialogContext()
                {
                    FtxDatas = new List<FtxInteractionData>(),
                    CommId = this.CommId,
                    BatchLogDto = context.BatchLogDto,
                    Questions = new List<Question>()
                        {
                            new Question("Current password", FtxDataType.STRING, context.BatchLogItem.SelfId, DialogName.PASSWORD_DIALOG, context.BatchLogItem.Caption,
                                languageCode: context.BatchLogItem.LanguageCode)
                        },
                    Menu = context.BatchLogItem
                });
                if (clickRet == DialogResult.CANCEL)
                    throw new FtxErrorException("User cancels");

                if (clickRet == DialogResult.OK)
                {
                    // change the password
                    if (context.PwdMaxAge != "nolimit")
                    {
                        String newPassword = context.BatchLogDto.InputResult;

                        FtxLogInfo(logGuid, "try to change password");
                        changeResult = this.ChangePassword(logGuid, newPassword);

                        if (changeResult == true)
                        {
                            // modify the old password to the new password
                            FtxLogInfo(logGuid, "password changed successfully");

                            context.Password = newPassword;
                        }
                        else
                        {
                            FtxLogInfo(logGuid, "password changed failed");
                        }
                    }
                    else
                    {
                        FtxLogInfo(logGuid, "password expiry status is '{0}', stop changing password flow", context.PwdMaxAge);
                    }
                }
            }
        }

        async Task<String> GetFinnovaIni(string logGuid, ContractDetailDTO contractDetail)
        {
            // Reads the bank's ini file: asks the database for the files stored for
            // contractDetail.Bank.Id and decodes the first one's content as UTF-8 text.
            string FinnovaIni = string.Empty;
            var files = await DBManagerTask(new DBManipulateRequest()
            {
                NeedReturn = true,
                Arguments = new DBManipulateArguments()
                {
                    Action = DBAction.GetBankFile,
                    BankId = contractDetail.Bank.Id
                }
            });

            // A null reply and an empty file list both give an empty string; when several files
            // exist, only the one at index 0 is used.
            if (files != null)
            {
                if (files.FileDatas.Count > 0)
                {
                    FileInfoDTO jsonFile = files.FileDatas[0];
                    FinnovaIni = StringUtil.GetUTF8String(jsonFile.FileContent);
                }
            }
            return FinnovaIni;
        }

        /// <summary>
        /// resend sms task
        /// -1062 : "Resending SMS TAN is allowed when the SMS link is expired or depleted and details of the previous TAN are still stored."
        /// </summary>
        /// <param name="logGuid"></param>
        /// <returns></returns>
        private async Task<ResendSmsResponse> ResendSmsTask(string logGuid)
        {
            // Posts the resend request and parses the decoded XML with GetResendSmsResponse; the
            // status codes in the summary are interpreted there, not here.
            string xml = await Post2BankResendSms(logGuid);

            return GetResendSmsResponse(xml);
        }

        async Task<String> Post2BankResendSms(string logGuid)
        {
            // The ini text is converted to UTF-8 bytes and Base64-encoded so it can sit inside an
            // XML element without escaping; an empty ini gives an empty element.
            string finnovaIni = await GetFinnovaIni(logGuid, this.ContractDetailDTO);

            var bytes = Encoding.UTF8.GetBytes(finnovaIni);
            var base64Ini = System.Convert.ToBase64String(bytes);

            // The request element carries the encoded ini, this.contractNumber and DIRECT=Y; it is
            // built from two strings that must be concatenated to close the element. Only the ini
            // inside it is Base64, and the XML itself goes into TARGET_REQUEST as built.
            string post_data1 = String.Format("<RTC_3000_XA_sendNewTAN><FINNOVA_INI>{0}</FINNOVA_INI><VERTRAG>{1}</VERTRAG>", base64Ini, this.contractNumber);
            string post_data2 = "<DIRECT>Y</DIRECT></RTC_3000_XA_sendNewTAN>";
            string base64post = String.Concat(post_data1, post_data2);

            string url = "https://www.onlinebank.example/lt/auth/getData.jsp?FINNOVA_EXEC=user_logon.pp";
            // base64 xml data
            string data = string.Format("TARGET_REQUEST={0}", base64post);

            FtxLogInfo(logGuid, "Send ResendSMS request to bank server");
            // The post goes through the shared _ftxIntra client under this.CommId, the same
            // channel every other request in this class uses.
            Response response = await this._ftxIntra.PostTask(logGuid, this.CommId, url, data);

            // The response body is Base64-decoded into the XML text that the caller's parser
            // expects.
            return Base64.Decode(response.ResponseBody);
        }

        #endregion


        #region change password
        /// <summary>
        /// task for change password to Finnova bank
        /// </summary>
        /// <param name="logGuid"></param>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        private async Task ChangePasswordTask(String logGuid, LoginContext context)
        {
            // Asks for the new password through a PASSWORD_INPUT interaction with the NewPassword
            // dialog and a null event argument, then sends it to the bank unless PwdMaxAge is
            // "nolimit"; the input dialog is shown in both cases.
            ChangePasswordResponse response = null;
            DialogEventArg e = null;
            bool changeResult;

            // get the new changed password
            var passArgs = await _ftxIntra.InteractionTask(new InteractionRequest()
            {
                InteractionType = FtxInteractionType.PASSWORD_INPUT,
                ExportDatas = new List<FtxInteractionData>()
                {
                    new FtxInteractionData() { Key = FtxInteractionDataType.UI_DIALOG, OriginalValue = this._dialogs[DialogType.NewPassword]},
                    new FtxInteractionData() { Key = FtxInteractionDataType.DIALOG_EVENT_ARG, OriginalValue = e}
                }
            });

            // change the password
            if (context.PwdMaxAge != "nolimit")
            {
                // An empty ImportDatas list gives an empty password; if the first value is not a
                // string, the as-cast yields null.
                String newPassword = (passArgs.ImportDatas.Count >= 1) ? passArgs.ImportDatas[0].OriginalValue as String : String.Empty;

                // Because newPassword is a string, this call resolves to the overload that posts
                // the password, not to this method itself.
                response = await this.ChangePasswordTask(logGuid, newPassword);
                // Success means result code 0; only then is context.Password replaced, so later
                // requests that read the context password use the new one.
                changeResult = (response.Result.ResultCode == 0);
                if (changeResult == true)
                {
                    // modify the old password to the new password
                    FtxLogInfo(logGuid, "password changed successfully");

                    context.Password = newPassword;
                }
                else
                {
                    FtxLogInfo(logGuid, "password changed failed");
                }
            }
            else
            {
                FtxLogInfo(logGuid, "password expiry status is '{0}', stop changing password flow", context.PwdMaxAge);
                
            }
        }

        /// <summary>
        /// task for change password to Finnova bank
        /// </summary>
        /// <param name="logGuid"></param>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        private async Task<ChangePasswordResponse> ChangePasswordTask(string logGuid, string newPassword)
        {
            ChangePasswordResponse response;

            // Posts the new password and turns the decoded XML into a ChangePasswordResponse
            // through GetChangePasswordResponse.
            string xml = await Post2BankNewPassword(logGuid, newPassword);

            response = GetChangePasswordResponse(xml);

            return response;
        }

        /// <summary>
        /// post new password to Finnova for change the password
        /// </summary>
        /// <param name="logGuid"></param>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        private async Task<String> Post2BankNewPassword(string logGuid, string newPassword)
        {
            string finnovaIni = await this.GetFinnovaIni(logGuid, this.ContractDetailDTO);
            var bytes = Encoding.UTF8.GetBytes(finnovaIni);
            var base64Ini = System.Convert.ToBase64String(bytes);

            // The new password is escaped with SecurityElement.Escape so XML characters cannot
            // break the element; for example "a<b&c" is sent as "a&lt;b&amp;c". The ini is the
            // only other content.
            string post_data1 = string.Format("<RTC_3000_XA_newPassword><FINNOVA_INI>{0}</FINNOVA_INI><PWD_NEW>{1}</PWD_NEW>", base64Ini, System.Security.SecurityElement.Escape(newPassword));
            string post_data2 = "</RTC_3000_XA_newPassword>";
            string base64post = String.Concat(post_data1, post_data2);
            string url = "https://www.onlinebank.example/lt/auth/getData.jsp?FINNOVA_EXEC=user_logon.pp";
            string data = string.Format("TARGET_REQUEST={0}", base64post);

            FtxLogInfo(logGuid, "Send change new password request to bank server");
            Response response = await this._ftxIntra.PostTask(logGuid, this.CommId, url, data);

            return Base64.Decode(response.ResponseBody);
        }

        #endregion

        #region Finnova Login process


        #region Sequence mehtods
        /// <summary>
        /// do FINNOVA login step 1
        /// </summary>
        /// <param name="logGuid"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private async Task DoStep1Task(String logGuid, LoginContext context)
        {
            // Sends step 1 with the context's contract number and password and stores the returned
            // status before checking it, so an empty status gives "Service error" even when the
            // result code is also nonzero.
            LoginStep1Response response = null;

            // login step 1 with user inputs
            response = await this.LoginStep1Task(logGuid, context.ContractNumber, context.Password);
            context.Status = response.Status;
            if (string.IsNullOrEmpty(context.Status) || (string.IsNullOrEmpty(response.Status)))
            {
                throw new FtxErrorException("Service error");
            }
            // A nonzero result code stops the login with the bank's description text; nothing is
            // copied into the context in that case.
            if (response.Result.ResultCode != 0)
            {
                throw new FtxErrorException(response.Result.ResultDescription);
            }

            // The last-login date from the response is stored application-wide under the key
            // "DateShown", only after both checks above have passed.
            StorageUtil.SetApplication("DateShown", response.DateLastLogin);

            // These fields feed later steps: Challenge and TokenType are read by GetCodeTask,
            // PwdMaxAge by the password-change code, and Status by HandleResponseCode.
            context.ChallengeId = response.ChallengeId;
            context.TokenType = response.TokenType;
            context.PwdMaxAge = response.PwdMaxAge;
            context.Challenge = response.Challenge;
            context.StrlDate = response.StrlDate;
        }

        private async Task<LoginStep1Response> LoginStep1Task(string logGuid, string contractNumber, string password)
        {
            LoginStep1Response response;

            // Step 1 always goes through the variant that sends the password and certificate
            // value.
            response = await this.LoginStep1WithPwd(logGuid, contractNumber, password);


            return response;
        }

        /// <summary>
        /// login step 1 without password, so that to query whether a password is needed
        /// </summary>
        /// <param name="logGuid"></param>
        /// <param name="contractId"></param>
        /// <returns></returns>
        private async Task<LoginStep1WithoutPwdResponse> LoginStep1WithoutPwd(string logGuid, string contractId)
        {
            LoginStep1WithoutPwdResponse response;

            // Sends only the ini and contract id, with no password, and parses the reply with
            // GetLoginStep1WithoutPwdResponse.
            string xml = await this.Post2BankLoginStep1WithoutPwd(logGuid, contractId);

            response = this.GetLoginStep1WithoutPwdResponse(xml);

            return response;
        }

        /// <summary>
        /// post request for finnova login step1
        /// the response:
        /// I0000 ok
        /// I0001 Update availableTAN credentials
        /// I1001 Password expires on login
        /// I1201 Grid list position expires on login
        /// -1317 Password to be changed by admin. Init and Forgotten password use
        /// -1318 Incorrect initial password. 3 wrong attempts block account
        /// </summary>
        /// <param name="contractNumber"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private async Task<String> Post2BankLoginStep1WithoutPwd(string logGuid, string contractId)
        {
            //get the finnova ini
            String finnovaIni = await this.GetFinnovaIni(logGuid, this.ContractDetailDTO);

            var bytes = Encoding.UTF8.GetBytes(finnovaIni);
            var base64Ini = System.Convert.ToBase64String(bytes);

            // The contract id is inserted into VERTRAG as given, without XML escaping, next to the
            // Base64 ini.
            String post_data1 = String.Concat("<RTC_3000_XA_login_step1>", "<FINNOVA_INI>" + base64Ini + "</FINNOVA_INI><VERTRAG>" + contractId + "</VERTRAG>");
            // DIRECT=Y and the closing tag come from this second string; both parts are needed for
            // a complete element.
            String post_data2 = "<DIRECT>Y</DIRECT></RTC_3000_XA_login_step1>";
            String base64post = String.Concat(post_data1, post_data2);

            String url = "https://www.onlinebank.example/lt/auth/getData.jsp?FINNOVA_EXEC=user_logon.pp";
            String data = string.Format("TARGET_REQUEST={0}", base64post);

            FtxLogInfo(logGuid, "Send login step 1 request to bank server");
            Response response = await this._ftxIntra.PostTask(logGuid, this.CommId, url, data);

            return Base64.Decode(response.ResponseBody);
        }

        /// <summary>
        /// login step 1
        /// </summary>
        /// <param name="logGuid"></param>
        /// <param name="contractNumber"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private async Task<LoginStep1WithPwdResponse> LoginStep1WithPwd(string logGuid, string contractId, string password)
        {
            LoginStep1WithPwdResponse response;

            // Posts step 1 with the password and parses the decoded XML through
            // GetLoginStep1WithPwdResponse.
            string xml = await this.Post2BankLoginStep1WithPwd(logGuid, contractId, password);

            response = this.GetLoginStep1WithPwdResponse(xml);

            return response;
        }

        /// <summary>
        /// post request for finnova login step1
        /// </summary>
        /// <param name="contractNumber"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private async Task<String> Post2BankLoginStep1WithPwd(string logGuid, string contractId, string password)
        {
            // The ini comes from the database, but the certificate is read from this instance's
            // CertInfo and CertPassword, not from the certificate values LoginTask placed in the
            // context.
            string finnovaIni = await GetFinnovaIni(logGuid, this.ContractDetailDTO);

            CertificateCrypto cc = new CertificateCrypto(this.CertInfo.FileContent, this.CertPassword);
            
            // The certificate subject is turned by CertificateUtil.FinnovaCertName into the holder
            // name sent as SSL_INHABER, and GenerateSSLValue combines the certificate with the
            // password to give SSL_VALUE.
            var cert = CertificateUtil.FinnovaCertName(cc.Cert.Subject);
            string sslValue = CertificateUtil.GenerateSSLValue(cc, password);

            // base64 encode the ini
            var bytes = Encoding.UTF8.GetBytes(finnovaIni);
            var base64Ini = System.Convert.ToBase64String(bytes);

            // The opening and closing parts of this request and its URL come from
            // Constants.Request rather than from literals as in the other posts; only the password
            // is XML-escaped, while contract id, SSL value and holder name are inserted as they
            // are.
            String combine1 = Constants.Request.LOGIN_CERT_PW;
            String combine2 = Constants.Request.LOGIN_CRYPTO;
            String xml = combine1 + "<FINNOVA_INI>" + base64Ini + "</FINNOVA_INI><VERTRAG>" + contractId + "</VERTRAG><PWD>" + System.Security.SecurityElement.Escape(password) + "</PWD><SSL_VALUE>" + sslValue + "</SSL_VALUE><SSL_INHABER>" + cert + "</SSL_INHABER>" + combine2;
            String url = Constants.Request.LOGIN_URL;
            String data = string.Format("TARGET_REQUEST={0}", xml);

            FtxLogInfo(logGuid, "Send login step 1 request to bank server");
            Response response = await this._ftxIntra.PostTask(logGuid, this.CommId, url, data);

            return Base64.Decode(response.ResponseBody);
        }

        /// <summary>
        /// task for finnova login step 2
        /// </summary>
        /// <param name="logGuid"></param>
        /// <param name="tan"></param>
        /// <returns></returns>
        private async Task<LoginStep2Response> LoginStep2Task(String logGuid, String tan)
        {
            LoginStep2Response response;

            // Posts the TAN and turns the decoded XML into a LoginStep2Response through
            // GetLoginStep2Response.
            String xml = await Post2Bank_FinnovaLogin_Step2(logGuid, tan);

            response = GetLoginStep2Response(xml);

            return response;
        }

        /// <summary>
        /// POST to bank's server for FINNOVA login step2
        /// </summary>
        /// <param name="logGuid"></param>
        /// <param name="tan"></param>
        /// <returns></returns>
        private async Task<String> Post2Bank_FinnovaLogin_Step2(string logGuid, string tan)
        {
            //construct post data
            string post_data1 = string.Format("<RTC_3000_XA_login_step2><TOKEN_RESPONSE>{0}</TOKEN_RESPONSE>", tan);
            // The step 2 body carries only TOKEN_RESPONSE: no ini and no contract number are sent.
            string post_data2 = "</RTC_3000_XA_login_step2>";

            string url = "https://www.onlinebank.example/lt/auth/getData.jsp?FINNOVA_EXEC=user_logon.pp";

            string base64post = post_data1 + post_data2;
            string data = string.Format("TARGET_REQUEST={0}", base64post);

            FtxLogInfo(logGuid, "Send login step 2 request to bank server");
            Response response = await this._ftxIntra.PostTask(logGuid, this.CommId, url, data);

            return Base64.Decode(response.ResponseBody);
        }

        #endregion

        #endregion

        #region Get challenge

        /// <summary>
        /// user inputs credentials, ex: tan
        /// </summary>
        /// <param name="logGuid"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private async Task GetUserCredentials(String logGuid, LoginContext context)
        {
            // photo tan url
            String challenge = context.Challenge;
            // Does the same TAN, dialog and screen sequence as GetCodeTask, but the first switch
            // uses context.QuestionType and photoTAN is started through an EXECUTE interaction
            // with a jtMENU job whose parameters are the challenge and context.Login.
            String tan = String.Empty;
            switch (context.QuestionType)
            {
                case QuestionType.PhotoTan:
                    Guid fileId = await CreatePhotoTanFileTask(challenge, context.ContractDetail, context.BatchLogItem);
                    List<string> param = new List<string>() { context.Challenge, context.Login };
                    await InteractionTask(new InteractionRequest()
                    {
                        InteractionType = FtxInteractionType.EXECUTE,
                        ExportDatas = new List<FtxInteractionData>()
                    {
                        new FtxInteractionData()
                        {
                             Key = FtxInteractionDataType.EXE_ARGS,
                             OriginalValue = new ComExecuteArguments()
                             {
                                 CallerId = logGuid,
                                 Version = "1.0.1.27",
                                 ExecuteDTO = new ComExecuteDTO()
                                 {
                                     JobType = ComType.jtMENU,
                                     Caption = "photoTAN",
                                     InParams = param,
                                     BatchLogItemMenu = context.BatchLogItem
                                 }
                             }
                        }
                    }
                    });
                    // The TAN is read from the batch log item's Value after the EXECUTE
                    // interaction returns, the same source the default branch uses.
                    tan = context.BatchLogItem.Value;
                    break;
                case QuestionType.MatrixTan:
                default:
                    tan = context.BatchLogItem.Value;
                    break;
            }

            // Same rule as in GetCodeTask: an empty TAN keeps the raw challenge and sets According
            // to Account.NONOT, while a non-empty one converts the challenge for display.
            if (string.IsNullOrEmpty(tan))
            {
                FtxLogInfo(logGuid, "Enter STL CODE step - response is empty,  use challenge value | {0}", challenge);
                According = Account.NONOT;
            }
            else
            {
                // convert the code to challenge code
                challenge = ConvertToChallengeCode(context.Challenge, tan);
                FtxLogInfo(logGuid, "Enter TAN step - challenge code is | {0}", challenge);
            }

            // Open up global screen
            InteractionData dlg = new InteractionDataDialog(new Dialog()
            {
                SelfId = Guid.NewGuid(),
                Title = "BatchEntryScreen",
                Caption = context.BatchLogItem.Description,
                BatchLogItemId = Guid.NewGuid(),
                LanguageCode = LocalMessage.EN_US.Key
            });
            // The dialog opened here gets fresh GUIDs for its own id and batch log item id and the
            // EN_US language key, unlike the dialog in GetCodeTask.
            await InteractionTask(new InteractionRequest()
            {
                InteractionType = FtxInteractionType.MESSAGE_EXCHANGE,
                ExportDatas = new List<FtxInteractionData>()
                {
                    dlg
                }
            });

            // Execute question dialog
            switch ((QuestionType)PhotoTanHelper.GetPublicToken(context.TokenType, false))
            {
                // This switch chooses from PhotoTanHelper.GetPublicToken(context.TokenType, false)
                // cast to QuestionType, so the dialog shown can differ from the branch that
                // fetched the TAN; the TAN passed to the photoTAN dialog first goes through
                // CommonUtil.DecodeTanFromBoldText.
                case QuestionType.PhotoTan:
                    await _dialogManager.ShowDialogForPhotoTanTask(new PhotoTanDialogExtendedContext()
                    {
                        QuestionType = context.QuestionType,
                        TanCode = CommonUtil.DecodeTanFromBoldText(tan),
                        LogGuid = logGuid,
                        Viewer = PhotoTanHelper.LoadPhotoTanView(),
                        DialogText = String.Format("Login Code: {0}", challenge),
                        PhotoTanPath = AppDomain.CurrentDomain.BaseDirectory + "PhotoTan.jpg"
                    });
                    break;
                case QuestionType.MatrixTan:
                default:
                    // This message dialog has no preset FtxDatas and no BatchLogDto, and its menu
                    // item uses new GUIDs for the header and log ids instead of the batch log's
                    // id.
                    await _dialogManager.ShowDialogTask(new DialogContext()
                    {
                        CommId = this.CommId,
                        Questions = new List<Question>()
                        {
                            new Question("Finnova Login", FtxDataType.STRING, dlg.SelfId, DialogName.MESSAGE_DIALOG, "Login",
                            languageCode: context.BatchLogItem.LanguageCode)
                        },
                        Menu = new BatchLogItemDTO()
                        {
                            Caption = "Login menu",
                            Convertable = 'N',
                            Description = "User login",
                            Value = string.Empty,
                            BatchLogHeaderId = Guid.NewGuid(),
                            BatchLogId = Guid.NewGuid(),
                            Position = PositionType.Middle,
                            Rowid = "1",
                            PictFilePath = "Resources/Banks/OnBa/BankIcons/logo_finnova_onbank.gif",
                            Types = new MenuType() {ActionType = 'D', DataType= 'L'},
                            DescType = TextType.Button,
                            DialogType = DIALOGTYPE.MESSAGE
                        }
                    });
                    break;
            }

            // Close up global screen
            (dlg as InteractionDataDialog).Context = 2;
            // The dialog is sent again with Context 2 after either branch returns, closing the
            // screen opened above.
            await InteractionTask(new InteractionRequest()
            {
                InteractionType = FtxInteractionType.MESSAGE_EXCHANGE,
                ExportDatas = new List<FtxInteractionData>()
                {
                    dlg
                }
            });
        }
        #endregion

        #region Logout
        /// <summary>
        /// logout from FSU server
        /// </summary>
        /// <returns></returns>
        public async Task LogoutTask()
        {
            // Each logout gets a new log id from FileUtil.GetNewCommId; the decoded reply XML is
            // logged, any exception is thrown again, and the finally block writes its log line
            // whether or not the post succeeded.
            string logGuid = FileUtil.GetNewCommId();
            try
            {
                String xml = await this.Post2BankLogout(logGuid);

                FtxLogInfo(logGuid, "Login step 2: erg: xml -> {0}", xml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                FtxLogInfo(logGuid, "Login step 2 : erg UserManager._login = false");
            }
        }

        /// <summary>
        /// post logout to bank's server
        /// </summary>
        /// <param name="logGuid"></param>
        /// <returns></returns>
        private async Task<String> Post2BankLogout(string logGuid)
        {
            // The logout request carries only the Base64 ini and is posted to the logout action of
            // the bank's URL instead of the logon action used by the other requests.
            string finnovaIni = await this.GetFinnovaIni(logGuid, this.ContractDetailDTO);

            var bytes = Encoding.UTF8.GetBytes(finnovaIni);
            var base64Ini = System.Convert.ToBase64String(bytes);

            //posting <RTC_3000_XA_logout> to target_request
            string post_data1 = "<RTC_3000_XA_logout> <FINNOVA_INI>" + base64Ini + "</FINNOVA_INI>";
            // The closing tag is kept in a separate string and appended, matching how the other
            // requests are built.
            string post_data2 = "</RTC_3000_XA_logout>";
            string base64post = post_data1 + post_data2;

            string url = "https://www.onlinebank.example/lt/auth/getData.jsp?FINNOVA_EXEC=user_logout.pp";
            string data = string.Format("TARGET_REQUEST={0}", base64post);

            FtxLogInfo(logGuid, "Send logout step request to bank server");
            Response response = await this._ftxIntra.PostTask(logGuid, this.CommId, url, data);

            // The response body is Base64-decoded, and the XML is returned only for logging; no
            // result code is checked.
            return Base64.Decode(response.ResponseBody);
        }
        #endregion

    }
}
