/*
 * Turns login results into next steps on the shared LoginContext: it reads the response code and
 * either ends the login, asks the user for a new password or a TAN so the login can be retried, or
 * stops with an error. It also finds or creates the contract's attached "Finnova.ini" file and
 * returns its path. Its last part requests an SMS resend by reading login step one's raw XML and
 * turning it into a response with a numeric result code. The methods return no outcome; results go
 * into context fields (Status, RetryLogin, DialogMessage, NewPassword, Code) or into the returned
 * response objects.
 */
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.Login
{
	public partial class OnBaLogin : LoginBase
	{
		/// <summary>
		/// Results come only from the context fields set here: RetryLogin true means another
		/// attempt should be made with the NewPassword or Code just stored, and Status says whether
		/// processing goes on, terminates or fails.
		/// </summary>
		private async Task processSmsResultAsync(string logGuid, LoginContext context)
		{
			await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" ResponseCode = \"{1}\"", new object[]
			{
				logGuid,
				context.ResponseCode
			});
			// Only codes 0, 14 and 12 have their own handling; any other code, negative ones
			// included, ends in a fatal error with no retry.
			switch (context.ResponseCode)
			{
			case 0:
				await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Message = \"Login successful\"", new object[]
				{
					logGuid
				});
				if (context.IsFinnovaCert)
				{
					context.DialogMessage = "Login (Finnova Certificate) successful";
				}
				else
				{
					// When Cert is null the quoted code in the message is empty, e.g. "Bitte
					// streichen Sie den Code '' ab."
					context.DialogMessage = string.Format("Login erfolgreich. Bitte streichen Sie den Code '{0}' ab.", (context.Cert != null) ? context.Cert.OriginalPath : string.Empty);
				}
				context.RetryLogin = false;
				context.Status = ExeStatus.IspContinue;
				// After a successful login, further dialogs for this batch log are marked as not
				// needed.
				await BatchLogUtil.SetNoMoreUserInteractionTask(LogType, context.BatchLog, FtxIntra, FtxLogger);
				break;
			case 14:
				await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Message = \"The customer must  define a new password \"", new object[]
				{
					logGuid
				});
				// Certificate logins cannot set a new password interactively, so code 14 is fatal
				// for them.
				if (context.IsFinnovaCert)
				{
					context.RetryLogin = false;
					context.Status = ExeStatus.IspFatalError;
				}
				else
				{
					NewPasswordResponse newPasswordResponse = await this._dialogManager.GetNewPasswordTask(QuestionType.Password, context.ContractDetail, context.BatchLog, string.Empty);
					// A missing or cancelled dialog result returns at once instead of breaking, so
					// no password is stored and RetryLogin is cleared.
					if (newPasswordResponse == null || newPasswordResponse.IsCanceled)
					{
						await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Message = \"New password not received! Session cancelled by the user!\"", new object[]
						{
							logGuid
						});
						await BatchLogUtil.SetNoMoreUserInteractionTask(LogType, context.BatchLog, FtxIntra, FtxLogger);
						context.Status = ExeStatus.IspTerminate;
						context.RetryLogin = false;
						return;
					}
					context.NewPassword = newPasswordResponse.NewPassword;
					context.RetryLogin = true;
				}
				break;
			case 12:
				await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Message = \"The customer must  define a new password \"", new object[]
				{
					logGuid
				});
				if (context.IsFinnovaCert)
				{
					await BatchLogUtil.SetNoMoreUserInteractionTask(LogType, context.BatchLog, FtxIntra, FtxLogger);
					context.RetryLogin = false;
					context.Status = ExeStatus.IspFatalError;
				}
				else
				{
					// The challenge is formatted and shown to the user only when a token type is
					// set, does not start with "G", and the challenge is new. IsNewChallenge is
					// then cleared, so a repeated code 12 shows only ResultDescription and does
					// not format the challenge a second time.
					if (!string.IsNullOrEmpty(context.TokenType) && !context.TokenType.StartsWith("G") && context.IsNewChallenge)
					{
						context.IsNewChallenge = false;
						context.Challenge = StringUtil.FormatLongChallengeCode(context.Challenge);
						context.DialogMessage = string.Format("{0} Eingabe für Lesegerät: '{1}'. Bitte geben Sie den Code ein.", context.ResultDescription, context.Challenge);
					}
					else
					{
						context.DialogMessage = context.ResultDescription;
					}
					CodeResponse codeResponse = await this._dialogManager.GetTanResponseTask(context.ContractDetail, context.BatchLog, context.DialogMessage);
					// If the TAN dialog is cancelled or returns null, the status is set to
					// terminate and the method returns without storing a code.
					if (codeResponse == null || codeResponse.IsCanceled)
					{
						await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Message = \"Tan not received! Session cancelled by the user!\"", new object[]
						{
							logGuid
						});
						await BatchLogUtil.SetNoMoreUserInteractionTask(LogType, context.BatchLog, FtxIntra, FtxLogger);
						context.Status = ExeStatus.IspTerminate;
						return;
					}
					context.Code = codeResponse.Code;
					context.RetryLogin = true;
				}
				break;
			default:
				await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Message = \"Login failed\" LoginAttemptNo = \"{1}\" IsStep1Passed = \"{2}\"", new object[]
				{
					logGuid,
					context.LoginAttemptNo,
					context.IsStep1Passed
				});
				await BatchLogUtil.SetNoMoreUserInteractionTask(LogType, context.BatchLog, FtxIntra, FtxLogger);
				context.Status = ExeStatus.IspFatalError;
				context.RetryLogin = false;
				break;
			}
		}

		/// <summary>
		/// Uses the first file tagged "Finnova.ini" on the contract. If there is none, or the
		/// lookup returns null, it creates an empty INI file with a fresh id and attaches it under
		/// the same tag, so later calls find that file instead of making another.
		/// </summary>
		private async Task<string> GetFinnovaIniPathAsync(string logGuid, DataContracts.ContractDetailDTO contractDetail)
		{
			await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" Call FtxIntraService.GetAttachedFilesByTag: ContractDetailDTO.Id = \"{1}\" Tag = \"Finnova.ini\"", new object[]
			{
				logGuid,
				contractDetail.Id
			});
			ListResult<DataContracts.FileInfoDTO> listResult = await this.FtxIntra.GetAttachedFilesByTag(contractDetail.Id, "Finnova.ini");
			Guid attachedFileId;
			if (listResult != null && listResult.List.Count > 0)
			{
				attachedFileId = listResult.List[0].Id;
			}
			else
			{
				await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" Call FtxIntraService.CreateEmptyFile: ContractDetailDTO.Id = \"{1}\" OrigName = \"Finnova.ini\"", new object[]
				{
					logGuid,
					contractDetail.Id
				});
				Guid guid = await this.FtxIntra.CreateEmptyFile(contractDetail.Id, Guid.NewGuid(), "Finnova.ini", "c:\\FTX NG\\Internal", "Finnova.ini", "c:\\FTX NG\\Internal", "INI");
				attachedFileId = guid;
				await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" Call FtxIntraService.AttachFile: ContractDetailDTO.Id = \"{1}\" FileId = \"{2}\" Tag = \"Finnova.ini\"", new object[]
				{
					logGuid,
					contractDetail.Id,
					attachedFileId
				});
				await this.FtxIntra.AttachFile(contractDetail.Id, attachedFileId, "Finnova.ini");
			}
			// Both branches end here; the file id, found or newly created, is resolved to a file
			// path.
			return await this.FtxIntra.GetFilePath(attachedFileId);
		}

		private async Task<ResendSmsResponse> ResendSmsTask(string logGuid)
		{
			// Starts with an empty response so the catch block can fill in Result when
			// GetLoginStep1RawXml or parsing throws.
			ResendSmsResponse r = new ResendSmsResponse();
			// The exception is kept and logged after the try/catch, so the caller gets r with
			// ResultCode -1 and does not see a thrown exception.
			ExceptionDispatchInfo exceptionDispatchInfo = null;
			try
			{
				string text = await this.GetLoginStep1RawXml(logGuid);
				r = this.GetResendSmsResponse(text);
			}
			catch (Exception ex)
			{
				exceptionDispatchInfo = ExceptionDispatchInfo.Capture(ex);
				// If GetLoginStep1RawXml or GetResendSmsResponse throws, r is still the empty
				// response made above, so its Result is created here.
				r.Result = new Result();
				r.Result.ResultCode = -1;
				r.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in StandardLogin.ResendSmsTask: Message = \"{1}\"", logGuid, ex.Message);
			}
			if (exceptionDispatchInfo != null && exceptionDispatchInfo.SourceException != null)
			{
				await this.FtxLogger.FatalExceptionTask(this.LogType, exceptionDispatchInfo.SourceException, "LogGuid = \"{0}\" Exception in StandardLogin.ResendSmsTask: ", new object[]
				{
					logGuid
				});
			}
			return r;
		}

        /// <summary>
        /// generate the response for resend sms
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private ResendSmsResponse GetResendSmsResponse(String xml)
        {
            ResendSmsResponse response = new ResendSmsResponse();

            response.Result = new Result();
            // Starts as failure code 1, so a page missing either tag returns code 1 and a
            // description naming the missing tag.
            response.Result.ResultCode = 1;

            response.Status = StringUtil.ExtractSubString(xml, "<STATUS>", "</STATUS>");
            if (string.IsNullOrEmpty(response.Status))
            {
                response.Result.ResultDescription = "Invalid Page: Cannot find '<STATUS>'";

                return response;
            }

            response.ErrMsg = StringUtil.ExtractSubString(xml, "<ERR_MSG>", "</ERR_MSG>");
            if (String.IsNullOrEmpty(response.ErrMsg))
            {
                response.Result.ResultDescription = "Invalid Page: Cannot find '<ERR_MSG>'";

                return response;
            }

            // The error message text becomes the description even when the status means success.
            response.Result.ResultDescription = response.ErrMsg;

            // A status starting with "I" means success (0). Otherwise the digits after the first
            // character become the code, e.g. "E17" gives 17. "E", "E0" or a non-numeric tail
            // parse to 0, and Math.Max raises that to 1, so a non-"I" status never reports
            // success.
            if (response.Status.StartsWith("I"))
            {
                response.Result.ResultCode = 0;
            }
            else
            {
                int code = 0;
                int.TryParse(response.Status.Substring(1), out code);
                response.Result.ResultCode = Math.Max(1, code);
            }

            return response;
        }
	}
}
