/*
 * Runs the Finnova login for one contract as a loop over a shared LoginContext. A first step
 * authenticates with the password, changing it first when a new one is pending. A second step then
 * sends a challenge answer chosen by token type. Key-file tokens are answered by signing the
 * challenge with the certificate, optical challenges by asking the user through a dialog, and
 * other tokens through the transaction-authentication call. After each pass, processSmsResultAsync
 * decides from the context whether to stop with a final status or to loop again while RetryLogin
 * holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.CommModule.Jobs.DirectNet;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using Newtonsoft.Json;
using Result = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Result;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.Login
{
    /// <summary>
    /// This is the implementation of the Login transaction for the Finnova protocol.
    /// </summary>
    public partial class OnBaLogin : LoginBase
    {
        #region Private Member
        /// <summary>
        /// Created once per instance in the constructor and handed to the DxiDialogManager that
        /// asks the user for an optical challenge response.
        /// </summary>
        DialogManager _dialogManager = null;
        #endregion

        public OnBaLogin(IFtxIntraService ftxIntra, IFtxLogManager ftxLogger, LogType logType, IHelperManager specificPlatform,
            FinnovaParams finnovaParams, string languageCode)
            : base(ftxIntra, ftxLogger, logType, specificPlatform, finnovaParams)
        {
            _dialogManager = new DialogManager(ftxIntra, ftxLogger);
        }

        #region специальные функции, связанные с формированием XML пакетов и разбором их  ответа

        /// <summary>
        /// Обработать ответ сервера по запросу статуса сессии (L19)
        /// </summary>
        /// <param name="xml">ответ сервера</param>
        /// <returns></returns>
        private Result GetSessionStatusResponse(string xml)
        {
            // Starts as failure (1) with the server's ERR_MSG text, so every exit below reports an
            // error unless the status begins with I.
            Result res = new Result();
            res.ResultCode = 1;
            res.ResultDescription = StringUtil.ExtractSubString(xml, "<ERR_MSG>", "</ERR_MSG>");
            string status = StringUtil.ExtractSubString(xml, "<STATUS>", "</STATUS>");
            if (string.IsNullOrEmpty(status))
            {
                res.ResultDescription = "Invalid Page: Cannot find '<STATUS>'";
                return res;
            }
            if (!string.IsNullOrEmpty(status) && status.StartsWith("I"))
            {
                res.ResultCode = 0;
                return res;
            }
            int n = 0;
            int.TryParse(status.Substring(1), out n);
            res.ResultCode = Math.Max(1, n);
            return res;
        }
        #endregion

        #region Step1Db

		/// <summary>
		/// Returns NewPassword only when a password change succeeded and a non-empty password was
		/// passed in; contract and batch log are required, the batch log item and certificate are
		/// only passed along or checked for presence.
		/// </summary>
		public async Task<LoginResult> LoginTask(
			string logGuid,
			string password,
			ContractDetailDTO contractDetailDto,
			BatchLogDTO batchLogDto,
			BatchLogItemDTO batchLogItem,
			FileInfoDTO certInfo = null,
			string certPassword = null)
		{
			if (contractDetailDto == null)
			{
				throw new ArgumentNullException(nameof(contractDetailDto), "ContractDetailDTO is mandatory parameter!");
			}

			if (batchLogDto == null)
			{
				throw new ArgumentNullException(nameof(batchLogDto), "BatchLogDTO is mandatory parameter!");
			}

			LoginResult result = new LoginResult { Result = new Result() };

			LoginContext context = new LoginContext()
			{ ContractDetail = contractDetailDto };

			string path = await GetFinnovaIniPathAsync(logGuid, contractDetailDto);
			context.FinnovaIniPath = path;


			context.BatchLog = batchLogDto;
			context.BatchLogItem = batchLogItem;
			context.RetryLogin = true;
			context.IsStep1Passed = false;
			context.Password = password;
			context.LastLoginErrorMessage = string.Empty;
			context.IsNewChallenge = false;
			// Bank 788 gets an upper-cased contract number; the literal "Empty" stands for no
			// contract number and is sent as an empty string.
			context.ContractNumber = FinnovaParams.BankId == 788 ? contractDetailDto.Number.ToUpper() : contractDetailDto.Number;
			if (context.ContractNumber == "Empty")
			{
				context.ContractNumber = string.Empty;
			}
			context.Cert = certInfo;
			bool mustExit = false;
			do
			{
				await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" LoginAttemptNo = \"{1}\"  IsStep1Passed = \"{2}\"", logGuid, context.LoginAttemptNo, context.IsStep1Passed);

				// Cleared on each pass so the checks below see only this pass's outcome.
				context.ResponseCode = 0;

				if (!context.IsStep1Passed)
				{
					if (!string.IsNullOrEmpty(context.NewPassword))
					{
						// A pending new password is set before logging in; a non-zero ResponseCode
						// from it skips both the login and step 2 in this pass.
						await ChangePasswordTask(logGuid, context);

						//Если смена пароля завершилась успешно, то сменим его в IHM
						if (context.IsNewPasswordSet && !string.IsNullOrEmpty(password))
						{
							result.NewPassword = context.Password;
						}
					}

					if (context.ResponseCode == 0)
					{
						await LoginTask(logGuid, context);

						if (context.ExeStatus == ExeStatus.IspFatalError || context.ExeStatus == ExeStatus.IspTerminate)
						{
							result.Result.ResultCode = context.ResponseCode;
							// The context's message is appended after "; " to whatever description
							// the result already holds.
							result.Result.ResultDescription = result.Result.ResultDescription + "; " + context.ResultDescription;
							result.Status = context.ExeStatus;
							return result;
						}
					}

					if (context.ResponseCode == 0)
					{
						// From here on, later passes skip step 1 and go to the branch that resends
						// the step 2 code or changes the password.
						context.IsStep1Passed = true;

						// When the server names no token type, mobile TAN is assumed.
						if (string.IsNullOrEmpty(context.TokenType))
						{
							context.TokenType = "M_TAN";
						}

						if (context.TokenType.StartsWith("K"))
						{


							// Token types starting with K are answered by signing the server
							// challenge with the certificate's key; an empty signature aborts as
							// fatal with code -1.
							context.Base64ChallengeResponse = await SignChallenge25519(logGuid, certInfo.Id, context.Challenge, certPassword);
							if (string.IsNullOrEmpty(context.Base64ChallengeResponse))
							{
								LoginResult loginResult = new LoginResult();
								loginResult.Status = ExeStatus.IspFatalError;
								loginResult.Result = new Result();
								loginResult.Result.ResultCode = -1;
								loginResult.Result.ResultDescription = "Sign (Finnova) error";
								return loginResult;
							}
						}
						else if (context.TokenType == "OPTICAL_CHALLENGE")
						{
							var fileManager = new CommModule.Common.IO.FileManager(SpecificPlatform, FtxIntra, FtxLogger, LogType);
							DxiDialogManager dxiDialogManager =
								new DxiDialogManager(FtxIntra, SpecificPlatform, FtxLogger, LogType, batchLogDto, contractDetailDto, _dialogManager, fileManager);
							ChallengeUserInput result2 = await dxiDialogManager.GetSecureSignResponseCode(context.Challenge, batchLogItem);
							context.Code = result2.ResponseCode;
						}
						else
						{
							// A certificate was supplied but the server asks for another token
							// type, so the login fails fatally with code -1.
							if (certInfo != null)
							{
								LoginResult loginResult = new LoginResult();
								loginResult.Status = ExeStatus.IspFatalError;
								loginResult.Result = new Result();
								loginResult.Result.ResultCode = -1;
								loginResult.Result.ResultDescription = string.Format("Tokentype is '{0}' NOT 'KEYFILE'", context.TokenType);
								return loginResult;
							}

							await MsTransaktionAuthentication(logGuid, context);

							if (context.ExeStatus == ExeStatus.IspFatalError || context.ExeStatus == ExeStatus.IspTerminate)
							{
								result.Result.ResultCode = context.ResponseCode;
								result.Result.ResultDescription = result.Result.ResultDescription + "; " + context.ResultDescription;
								result.Status = context.ExeStatus;
								return result;
							}
						}

						// With a certificate the signed challenge is sent, otherwise the code
						// gathered from the user or the authentication step; an empty code counts
						// as the user cancelling and is reported as 99.
						string codeToLog = certInfo != null ? context.Base64ChallengeResponse : context.Code;
						if (!string.IsNullOrEmpty(codeToLog))
						{
							var loginStep2Response = await LoginStep2(logGuid, codeToLog);
							context.ResponseCode = loginStep2Response.Result.ResultCode;
							context.ResultDescription = loginStep2Response.Result.ResultDescription;
						}
						else
						{
							context.ResponseCode = 99;
							context.ResultDescription = "Cancelled by user";
						}
					}
				}
				else //context.IsStep1Passed
				{
					if (string.IsNullOrEmpty(context.NewPassword))
					{
						// Resends step 2 with the code stored on an earlier pass, as when
						// processSmsResultAsync asked for a retry.
						string executingCode = certInfo != null ? context.Base64ChallengeResponse : context.Code;
						var loginStep2Response = await LoginStep2(logGuid, executingCode);

						context.ResponseCode = loginStep2Response.Result.ResultCode;
						context.ResultDescription = loginStep2Response.Result.ResultDescription;
					}
					else
					{
						// A password change requested after step 1 uses the overload that takes
						// only the new password and copies its result into the context.
						var changePasswordResponse = await ChangePasswordTask(logGuid, context.NewPassword);

						context.ResponseCode = changePasswordResponse.Result.ResultCode;
						context.ResultDescription = changePasswordResponse.Result.ResultDescription;
					}

					// Cleared so the next pass does not repeat the change.
					context.NewPassword = null;
				}
				// Sets context.Status and RetryLogin from this pass's response code and
				// description, which decides whether the loop goes on.
				await processSmsResultAsync(logGuid, context);

				// Any status other than IspContinue ends the login with the context's code and
				// description.
				if (context.Status != ExeStatus.IspContinue)
				{
					result.Status = context.Status;
					result.Result = new Result()
					{
						ResultCode = context.ResponseCode,
						ResultDescription = context.ResultDescription
					};
					mustExit = true;
					break;
				}

			} while (context.RetryLogin);
			if (!mustExit)
			{
				// Reached only when RetryLogin became false without a final status having been
				// set.
				result.Status = ExeStatus.IspContinue;
			}
			return result;
		}

		#endregion Step1Db
	}
}
