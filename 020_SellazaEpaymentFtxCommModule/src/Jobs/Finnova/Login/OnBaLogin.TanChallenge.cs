/*
 * Runs the TAN challenge step of a login. It builds a prompt and a question type from the first
 * letter of the token type. For photoTAN tokens it first stores the Base64 challenge as an image
 * file. It then asks the user for a code through the dialog manager and asks again after each
 * successful SMS resend. The result goes into the shared LoginContext: either the entered code, or
 * a terminated status with response code -1 if the user cancels. A separate helper signs a
 * challenge with a certificate file looked up by its id.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.DataContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.Login
{
    public partial class OnBaLogin : LoginBase
    {
        /// <summary>
        /// Reads TokenType, Challenge, ContractDetail and BatchLog from the context and writes
        /// either Code or the termination fields back to it. The prompt text is built before any
        /// dialog, so a server-display token throws before the user is asked anything.
        /// </summary>
        private async Task MsTransaktionAuthentication(string logGuid, LoginContext context)
        {
            var nextStep = GetDialogText(context);

            var fileId = Guid.Empty;
            // Only tokens starting with 'O' get an image file; every other token passes Guid.Empty
            // as the file id to the dialog.
            if (context.TokenType.StartsWith("O"))
            {
                fileId = await CreatePhotoTanFileTask(context.Challenge, context.ContractDetail, context.BatchLogItem);
            }

            var questionType = GetQuestionType(context.TokenType);

            CodeResponse code;

            // "REQUERY mTan" is the value the dialog returns to ask for a new SMS. If the resend
            // returns result code 0, the same prompt is shown again. Any other result leaves the
            // loop with that value still in code.Code.
            while (true)
            {
                code = await _dialogManager.GetCodeTask(questionType, context.ContractDetail, context.BatchLog, nextStep, fileId);

                // A null response and an explicit cancel are handled the same way.
                // ResultDescription is appended to with +=, so any earlier text stays in front of
                // the message.
                if (code == null || code.IsCanceled)
                {
                    await FtxLogger.ErrorTask(LogType, "LogGuid = \"{0}\" Message = \"Code not received! Session cancelled by the user!\"", logGuid);
                    await BatchLogUtil.SetNoMoreUserInteractionTask(LogType, context.BatchLog, FtxIntra, FtxLogger);
                    context.ExeStatus = ExeStatus.IspTerminate;
                    context.ResponseCode = -1;
                    context.ResultDescription +=  "Code not received! Session cancelled by the user!";
                    return;
                }

                if (code.Code != "REQUERY mTan")
                    break;

                var resendResponse = await ResendSmsTask(logGuid);

                if (resendResponse.Result.ResultCode == 0)
                    continue;

                break;
            }
           
            // Reached only on the non-cancel path, so Code stays unset when the session is
            // terminated.
            context.Code = code.Code;

            
        }

        /// <summary>
        /// get question type by token type
        /// </summary>
        /// <param name="tokenType"></param>
        /// <returns></returns>
        private QuestionType GetQuestionType(String tokenType)
        {
            // A null or empty token type falls back to MatrixTan, and so does every token type
            // that does not start with 'O', including SMS ('M') tokens.
            if (!string.IsNullOrEmpty(tokenType) && tokenType.StartsWith("O"))
            {
                return QuestionType.PhotoTan;
            }
            return QuestionType.MatrixTan;
        }

        private String GetDialogText(LoginContext context)
        {
            if (String.IsNullOrEmpty(context.TokenType))
            {
                return string.Empty;
            }

            String text = string.Empty;
            // Only the first character selects the prompt. For example, a 'G' token with Challenge
            // "5" gives "...Position '5' ein.", and a non-empty StrlDate adds " (Liste:
            // <StrlDate>)".
            switch (context.TokenType[0])
            {
                case 'M':
                    // SMS TAN method
                    text = "Bitte geben Sie den mTAN ab SMS ein.";
                    break;
                case 'G':
                    // List method
                    text = String.Format("Bitte geben Sie den Passwortzusatz Position '{0}' ein.", context.Challenge);

                    if (!String.IsNullOrEmpty(context.StrlDate))
                    {
                        String list = "Liste";
                        text = String.Format(text + " ({0}: {1})", list, context.StrlDate);
                    }

                    break;
                case 'C':
                    // Dynamic password method
                    text = "Eingabe für Lesegerät: '{0}'. Bitte geben Sie den Code ein.";
                    // The raw challenge is reformatted by StringUtil and then placed into the
                    // '{0}' slot of the prompt.
                    var formatCrc = StringUtil.FormatLongChallengeCode(context.Challenge);
                    text = String.Format(text, formatCrc);
                    break;
                case 'O':
                    // photoTAN method
                    text = "Bitte scannen Sie das angezeigte Mosaik ein und geben Sie den auf Ihrem Gerät angezeigten Sicherheitscode ein.";
                    break;
                case 'S':
                    // Server display method
                    throw new NotImplementedException("SERVER_DISPLAY --> noch nicht implementiert!");
                // Unrecognised letters fall through with an empty prompt.
                default:
                    break;
            }

            return text;
        }

        /// <summary>
        /// Creates a file record, resolves its path, writes the decoded image to that path and then
        /// calls UpdateFile on the record. The returned id is what the dialog uses to show the
        /// image. The fresh GUID is used only to correlate these log lines, not the caller's
        /// logGuid.
        /// </summary>
        private async Task<Guid> CreatePhotoTanFileTask(string challenge, ContractDetailDTO contract, BatchLogItemDTO batchLogItem)
        {
            var strTransactionId = Guid.NewGuid().ToString();
            await FtxLogger.DebugTask(LogType,
                "LogGuid = \"{0}\" Entered CreatePhotoTanFileTask: ContractDetailDTO.Number = \"{1}\" BatchLogItemDTO.Id = \"{2}\"",
                strTransactionId, contract.Number, batchLogItem.Id);

            await FtxLogger.DebugTask(LogType,
                "LogGuid = \"{0}\" Call FtxIntraService.CreateEmptyFile", strTransactionId);

            var imageFileId = await FtxIntra.CreateEmptyFile(contract.Id, batchLogItem.Id, "PhotoTan.Png", "c:\\tmpData\\", "PhotoTan.Png", "c:\\tmpData\\", "PTAN");
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" FtxIntraService.CreateEmptyFile returned: ImageFileId = \"{1}\"", strTransactionId, imageFileId);

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Call FtxIntraService.GetFilePath", strTransactionId);
            var imagePath = await FtxIntra.GetFilePath(imageFileId);
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" FtxIntraService.GetFilePath returned: ImageFullPath = \"{1}\"", strTransactionId, imagePath);

            // The challenge is Base64; the decoded image bytes are written as they are.
            var imageData = Convert.FromBase64String(challenge);

            var fileMgr = new FileManager(SpecificPlatform, FtxIntra, FtxLogger, LogType);

            // The write result is only logged; UpdateFile runs and the id is returned whether or
            // not the write succeeded.
            var imageSaved = await fileMgr.Write2File(imagePath, imageData);
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Write photo tan into file: IsWritten = \"{1}\"", strTransactionId, imageSaved);

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Call FtxIntraService.UpdateFile", strTransactionId);
            await FtxIntra.UpdateFile(imageFileId);

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit CreatePhotoTanFileTask", strTransactionId);
            return imageFileId;
        }
        /// <summary>
        /// Signs the challenge using certificate type 25519.
        /// This method retrieves the certificate's file path and signs the challenge using the specified password.
        /// </summary>
        /// <param name="logGuid">Identifier used to correlate the logging entries.</param>
        /// <param name="certFileId">Id of the stored certificate file</param>
        /// <param name="challenge">Challenge string to sign</param>
        /// <param name="certPwd">Password for decrypting private key</param>
        /// <returns>Signature for this challenge</returns>
        private async Task<string> SignChallenge25519(string logGuid, Guid certFileId, string challenge, string certPwd)
        {
            await FtxLogger.DebugTask(LogType,
                "LogGuid = \"{0}\" Call FtxIntraService.GetFilePath: CertFileId = \"{1}\"",
                logGuid, certFileId);

            var certPath = await FtxIntra.GetFilePath(certFileId);

            await FtxLogger.InfoTask(LogType,
                "LogGuid = \"{0}\" FtxIntraService.GetFilePath returned: CertPath = \"{1}\"", logGuid, certPath);

            await FtxLogger.DebugTask(LogType,
                "LogGuid = \"{0}\" Call FtxIntraService.SignChallenge", logGuid);

            // The signing itself is done by the FtxIntra service, using the resolved path and the
            // password. The signature is returned as is and, unlike the path, is not logged.
            var signature = await FtxIntra.SignChallenge(challenge, certPath, certPwd);

            return signature;
        }
    }
}
