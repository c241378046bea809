/*
 * Part of the EBICS job that handles the login step and the helpers around it. ExecLogin stores
 * the batch item and opens an HPV session. InitAsync sets the base job data and then builds the
 * file manager. DisplayResponseDetail turns an upload-initialisation response into a body return
 * code, or throws if the header reports an error. The two UbsAckState helpers read sequence
 * counters from the contract session whose type matches the current batch item, so they depend on
 * BatchLogItemDto already being set.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics
{
    #region using

    using Sellaza.Epayment.Common.DataContracts;
    using Sellaza.Epayment.Ftx.CommModule.Common.IO;
    using Sellaza.Epayment.Ftx.CommModule.Contracts;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
    using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Response;
    using Sellaza.Epayment.Ftx.DataContracts;
    using Sellaza.Epayment.Ftx.InternalContracts;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Common;

    #endregion

    public partial class EbicsStandardob : JobBase
    {
        #region Private methods

        /// <summary>
        /// Returns the body return code and outputs the bank's transaction id; datasize is always
        /// set to 0.
        /// </summary>
        private string DisplayResponseDetail(out string transactionId, out int datasize, ResponseTypeUpldInitialisationData responseParser)
        {
            //Bankanzeige
            responseParser.GetResultDetails(out string headerReturnCode, out string headerReportText, out string bodyReturnCode, out transactionId, out string transactionPhase);

            datasize = 0;
            string transId = transactionId;

            // The bank's answer goes to the job's log, and Wait blocks the caller until it is
            // written.
            DisplayResponseDetail(headerReturnCode, headerReportText, bodyReturnCode, transId, transactionPhase).Wait();

            // A header code passes only if it parses to zero, such as "000000". A code like
            // "091002" becomes 91002 and throws with the report text, and a non-numeric code makes
            // Convert.ToInt32 throw.
            if (string.IsNullOrEmpty(headerReturnCode) || Convert.ToInt32(headerReturnCode) != 0)
            {
                throw new Exception($"Error: {headerReportText} (Code: {headerReturnCode})");
            }

            // The body code is not checked here, so the caller must judge it.
            return bodyReturnCode;
        }

        private async Task FinAsync()
        {
             await CommModule.Common.AwaiterHelper.FinaliseAsync();
        }

        private async Task<bool> FinWithResultAsync()
        {
            // Always reports false once finalisation has finished.
            await CommModule.Common.AwaiterHelper.FinaliseAsync();

            return false;
        }

        private async Task InitAsync(IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, BatchLogDTO batchLog, 
            BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetailDto, string languageCode, LogType logType)
        {
            await base.SetData(ftxIntraService, ftxLogger, batchLog, batchLogItem, contractDetailDto, languageCode, logType);

            // A new file manager replaces any earlier one on each call, and it is built after the
            // base data is set.
            _fileManager = new FileManager(SpecificPlatform, ftxIntraService, ftxLogger, logType);
        }

        public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item)
        {
            // The same id tags the entry and exit log lines, so one login can be traced through
            // the log.
            string logGuid = Guid.NewGuid().ToString();

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Entered EbicsJob.ExecLogin: BatchLogDTO.Id = \"{1}\" BatchLogItemDTO.Id = \"{2}\" ContractDetailDto.Number = \"{3}\"",
                logGuid, BatchLogDto.Id, item.Id, ContractDetailDto.Number);

            // This must be set before the session work, because the sequence-state lookups match
            // sessions on this item's Type.
            BatchLogItemDto = item;
            await GetHpvSession(logGuid);

            // Login always reports continue, and any failure from GetHpvSession reaches the caller
            // as an exception.
            ExeStatus exeStatus = ExeStatus.IspContinue;

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit EbicsJob.ExecLogin:  ExeStatus = \"{1}\"", logGuid, exeStatus);

            return new ExeResult { Status = exeStatus };
        }

        private async Task ErfolgIniMeldungSpeichern(bool isOk)
        {
            await Task.FromResult(0);
        }

        private async Task ErfolgHiaMeldungSpeichern(bool isOk)
        {
            await Task.FromResult(0);
        }

        private async Task ErfolgHpbMeldungSpeichern(bool isOk)
        {
            await Task.FromResult(0);
        }

        private async Task UpdateUbsSeqStatisticUnExpected(int lastSeqNumber)
        {
            await Task.FromResult(0);
        }

        private UbsAckState GetNewUbsAckState()
        {
            // The first session whose type matches supplies the sent, expected and error values.
            foreach (SessionDTO session in _contract.Contract.Sessions)
                if (session.Type == BatchLogItemDto.Type)
                    return new UbsAckState(session.SentSequenceNumber, session.ExpectedSequenceNumber, session.SequenceErrorAt);

            // With no matching session, the state starts at sent 0, expected 1 and no error.
            return new UbsAckState(0, 1, null);
        }

        private void SetNewUbsAckState(ref UbsAckState ubsAckState)
        {
            // If no session matches, ubsAckState is left unchanged.
            foreach (SessionDTO session in _contract.Contract.Sessions)
                if (session.Type == BatchLogItemDto.Type)
                {
                    ubsAckState.SetPastValues(session.SentSequenceNumber, session.ExpectedSequenceNumber, session.SequenceErrorAt);
                    return;
                }
        }

        #endregion
    }
}
