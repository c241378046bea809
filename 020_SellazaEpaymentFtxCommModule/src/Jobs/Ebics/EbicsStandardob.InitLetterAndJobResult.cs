/*
 * Writes the init letter only when the contract has no key letter file yet, and closes a batch log
 * item by stamping its finish time, settling its final state and detail text, then saving it
 * through the intra service.
 */
using System;
using System.Threading.Tasks;

using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics
{
    public partial class EbicsStandardob : JobBase
    {
        #region order

        public async Task SaveInitLetterIfMissing(ClientConfiguration config)
        {
            // An empty Guid means no key letter file is recorded, so one is written; otherwise
            // nothing happens.
            if (_contract.KeyLetterFileId == Guid.Empty)
            {
                await SaveMyInitLetter(config);
            }
        }

        #endregion

        #region jobResult

        public async Task SaveJobResult(int jobRc, string jobRcText, LogType logType)
        {
            // Never forces DoneNoAck.
            await SaveJobResult(jobRc, jobRcText, false, logType);
        }

        public async Task SaveJobResult(int jobRc, string jobRcText, bool setDoneNoAck, LogType logType)
        {
            BatchLogItemDto.FinishedAt = DateTime.Now;

            if (setDoneNoAck)
            {
                BatchLogItemDto.State = ItemExecStateDTO.DoneNoAck;
            }
            else if (BatchLogItemDto.State == ItemExecStateDTO.Running || BatchLogItemDto.State == ItemExecStateDTO.DoneNoAck)
            {
                // Only Running or DoneNoAck items get a final state: jobRc 1 gives Done, any other
                // value, such as 0, gives Failed.
                BatchLogItemDto.State = jobRc == 1 ? ItemExecStateDTO.Done : ItemExecStateDTO.Failed;
            }

            // Short detail text, such as "OK" (2 characters after trimming), is replaced by text
            // built from the return code.
            if (BatchLogItemDto.DetailInfo.Trim().Length < 15)
            {
                BatchLogItemDto.DetailInfo = GetDetailInfo(jobRc, jobRcText, null, logType);
            }

            await FtxIntraService.SaveBatchLogItem(BatchLogItemDto);
        }

        #endregion
    }
}
