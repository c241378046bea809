/*
 * Runs one batch log item of an EBICS job. It marks the item Running and saves it, then picks the
 * work from the item's session type: an initialisation upload, a key download, a payment file
 * upload or a statement-style download. It then maps the outcome to a final state and saves the
 * item again. Several cases share code by setting ebicsdatatype and srcfilename first and then
 * jumping with goto into the DTA upload case or the MT940 download case. Uploads for BankId "230"
 * also reset pending state before sending and poll for an acknowledgement afterwards.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics
{
    public partial class EbicsStandardob : JobBase
    {
        /// <summary>
        /// After the assignment below, item and BatchLogItemDto point to the same object, so
        /// changes made through either one show up in both.
        /// </summary>
        public override async Task ExecuteBatchLogItem(BatchLogItemDTO item)
        {
            // A null item is logged as fatal and rethrown before anything is saved, so no batch
            // log item is touched.
            if (item == null)
            {
                await FtxLogger.FatalTask(LogType, "ArgumentNullException in EbicsJob.ExecuteBatchLogItem: BatchLogItemDTO is NULL!");
                throw new ArgumentNullException("item", "BatchLogItemDTO is mandatory!");
            }
            // The random id links the entry and exit debug lines of this one run in the log.
            var localLogGuid = Guid.NewGuid().ToString();
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered EbicsJob.ExecuteBatchLogItem:  BatchLogDTO.Id = \"{1}\" BatchLogItemDTO.Id = \"{2}\" BatchLogItemDTO.Type = \"{3}\"", localLogGuid, BatchLogDto.Id, item.Id, item.Type);
            BatchLogItemDto = item;
            BatchLogItemDto.StartedAt = DateTime.Now;
            BatchLogItemDto.State = ItemExecStateDTO.Running;
            // Saving Running before the work starts makes the item show as in progress while the
            // bank exchange, which can take minutes, is under way.
            await FtxIntraService.SaveBatchLogItem(BatchLogItemDto);

            // These two values are set by the LSV, ESR, exchange-rate and FT63 cases before they
            // jump with goto, so the shared code after the jump uses their values.
            var ebicsdatatype = DataType.Unknown; // needed for 230
            var srcfilename = string.Empty; // needed for 230
            ItemExecStateDTO batchlogitemdtostate;
            try
            {
                switch (BatchLogItemDto.Type)
                {
                    case SessionTypeDTO.XInitUpld:
                        await FtxLogger.InfoTask(LogType, "Start upload INI and HIA.");
                        BatchLogItemDto.State = batchlogitemdtostate = await SendIniAndHia(localLogGuid);
                        break;
                    case SessionTypeDTO.XInitDnld:
                        await FtxLogger.InfoTask(LogType, "Start download HPB.");
                        BatchLogItemDto.State = batchlogitemdtostate = await BankHpbMeldung();
                        break;
                    case SessionTypeDTO.OutDta:
                        // The type check stops an LSV item that arrives via goto from fetching a
                        // DTA source file again, which would overwrite the file name and data type
                        // LSV already set.
                        if (BatchLogItemDto.Type == SessionTypeDTO.OutDta)
                        {
                            ebicsdatatype = DataType.Dta;
                            var sfresult = await GetSourceFile("DTA", LogType.LogByBatchLogId, localLogGuid);
                            srcfilename = sfresult.FileName;
                            await FtxLogger.InfoTask(LogType, "Start upload DTA. ({0})", srcfilename);
                        }
                        UbsAckState ubsack = null; // needed for 230
                        // check for unexpected state and reset, when state is unexpected
                        // needed for 230, because of only one order per day
                        if (_contract.Contract.BankId == "230")
                        {
                            string tmpackseqnr; 
                            tmpackseqnr = await GetUbsReporting(ebicsdatatype);
                            if (!String.IsNullOrWhiteSpace(tmpackseqnr)) // unexpected state found -> reset
                            {
                                // Convert.ToInt32 throws on a non-numeric sequence number; the
                                // catch below then marks the item Failed.
                                await ResetSession(Convert.ToInt32(tmpackseqnr));
                            }
                            ubsack = GetNewUbsAckState();
                        }
                        // For BankId "230" the upload runs only after any leftover session has
                        // been reset.
                        var rctup = await UploadExecute(srcfilename, ebicsdatatype);
                        await FtxLogger.InfoTask(LogType, "End of upld. (success: {0}; errmsg: {1}", rctup.Success?"true":"false", string.IsNullOrWhiteSpace(rctup.ErrMsg) ? "empty" : rctup.ErrMsg);
                        if ((rctup.Success) && (_contract.Contract.BankId == "230"))
                        {
                            // The first wait is 60 seconds and each later wait is 15, so all 15
                            // attempts add up to 60 + 14 × 15 = 270 seconds of delay at most.
                            var maxgetackretry = 15;
                            int secondsdelay;
                            for (var numberofattempts = 0;
                                // ReSharper disable once PossibleNullReferenceException
                                numberofattempts < maxgetackretry; // AssertNotNull no need; ubsack set above //

                                numberofattempts++)
                            {
                                secondsdelay = (numberofattempts > 0) ? 15 : 60;
                                // The state and detail text are saved before and after each wait,
                                // so anyone watching sees the current attempt, for example
                                // "Attempt 3 of 15".
                                BatchLogItemDto.State = ItemExecStateDTO.Running;
                                var tmpdetailinfo = String.Format("Wait {0} seconds to \'Get ACK\' from UBS. Attempt {1} of {2}.", secondsdelay, numberofattempts+1, maxgetackretry);
                                BatchLogItemDto.DetailInfo = GetDetailInfo(0, tmpdetailinfo, null, LogType);
                                await FtxIntraService.SaveBatchLogItem(BatchLogItemDto);
                                await Task.Delay(secondsdelay*1000);
                                BatchLogItemDto.State = ItemExecStateDTO.Running;
                                BatchLogItemDto.DetailInfo = GetDetailInfo(0, "Get ACK from UBS.");
                                await FtxIntraService.SaveBatchLogItem(BatchLogItemDto);
                                // The last argument is true only on the fifteenth attempt, telling
                                // the download that this is its final chance; a true result ends
                                // the polling early.
                                if (await DownloadAndAcceptNotReceiptedStatesAndReports(ebicsdatatype, rctup, numberofattempts + 1 == maxgetackretry))
                                    break;
                            }
                            // The acknowledgement state is updated and its XML is attached to the
                            // item as UbsSeq.xml, whether or not the polling succeeded.
                            SetNewUbsAckState(ref ubsack);
                            var filecontent = ubsack.GetXmlInfo();
                            AddFile2BatchLogItem(filecontent, "UbsSeq.xml", "UBS.SEQ");
                        }
                        // The upload result decides the final state only if nothing during polling
                        // already moved the state away from New or Running.
                        if (BatchLogItemDto.State == ItemExecStateDTO.New || BatchLogItemDto.State == ItemExecStateDTO.Running)
                        {
                            if (rctup.Success)
                                BatchLogItemDto.State = ItemExecStateDTO.Done;
                            else
                                BatchLogItemDto.State = ItemExecStateDTO.Failed;
                            BatchLogItemDto.DetailInfo = GetDetailInfo(0, String.IsNullOrWhiteSpace(rctup.ErrMsg) ? "OK" : rctup.ErrMsg, null, LogType);
                        }
                        ubsack = null;
                        rctup = null;
                        break;
                    case SessionTypeDTO.OutLsv:
                        ebicsdatatype = DataType.LsvPlus;
                        // The LSV+ file is requested under the same "DTA" source key as a DTA
                        // upload; only the data type differs.
                        var lsvresult = await GetSourceFile("DTA", LogType.LogByBatchLogId, Guid.NewGuid().ToString());
                        srcfilename = lsvresult.FileName;
                        await FtxLogger.InfoTask(LogType, "Start upload LSV+. ({0})", srcfilename);
                        // go on with the DTA case, because the following code is the same as for DTA
                        goto case SessionTypeDTO.OutDta;
                    case SessionTypeDTO.InMt940:
                        // As in the DTA case, the check keeps the data type set by the ESR,
                        // exchange-rate and FT63 cases when they jump here.
                        if (BatchLogItemDto.Type == SessionTypeDTO.InMt940)
                        {
                            ebicsdatatype = DataType.MT940;
                            await FtxLogger.InfoTask(LogType, "Start download MT940.");
                        }
                        var rcdown = await DownloadStandardOrderAsync(true, true, ebicsdatatype, true);
                        await FtxLogger.InfoTask(LogType, "End of dnld. (success: {0}; nodata: {1}; datalen: {2}; message: {3}", rcdown.Success?"true":"false", rcdown.Nodata?"true":"false", rcdown.DataLen, rcdown.ErrMsg.Length == 0 ? "empty" : rcdown.ErrMsg);

                        // No data takes priority over success, so an empty download ends as
                        // DoneNoData rather than Done.
                        if (rcdown.Nodata)
                            BatchLogItemDto.State = ItemExecStateDTO.DoneNoData;
                        else if (rcdown.Success)
                            BatchLogItemDto.State = ItemExecStateDTO.Done;
                        else
                            BatchLogItemDto.State = ItemExecStateDTO.Failed;
                        BatchLogItemDto.DetailInfo = GetDetailInfo(0, String.IsNullOrWhiteSpace(rcdown.ErrMsg) ? "OK" : rcdown.ErrMsg);
                        rcdown = null;
                        break;
                    case SessionTypeDTO.InEsr:
                        ebicsdatatype = DataType.Esr;
                        await FtxLogger.InfoTask(LogType, "Start download ESR.");
                        goto case SessionTypeDTO.InMt940;
                    case SessionTypeDTO.InExch:
                        ebicsdatatype = DataType.Devisen;
                        await FtxLogger.InfoTask(LogType, "Start download Exchange rates.");
                        goto case SessionTypeDTO.InMt940;
                    case SessionTypeDTO.InDtaPtk:
                        // A DTA protocol download for any bank other than "230" throws, and the
                        // catch marks the item Failed.
                        if (_contract.Contract.BankId != "230") throw new Exception("DTA Protokoll??");
                        ebicsdatatype = DataType.FT63;
                        await FtxLogger.InfoTask(LogType, "Start download FT63.");
                        goto case SessionTypeDTO.InMt940;
                    default:
                        // An unhandled session type throws here and the item ends as Failed
                        // through the catch.
                        throw new NotImplementedException();
                }
            }
            catch (Exception ex)
            {
                // Because item is the same object as BatchLogItemDto, this check keeps any detail
                // text written before the exception and only fills in the exception text when none
                // exists.
                if (String.IsNullOrWhiteSpace(item.DetailInfo))
                    BatchLogItemDto.DetailInfo = GetDetailInfo(1, "Fehler: Der Auftrag/Job konnte nicht ausgeführt werden:\r\n\r\n" + ex, null, LogType);
                BatchLogItemDto.State = ItemExecStateDTO.Failed;
            }

            // This safety net turns any item still New or Running into Failed, so no item is
            // stored as unfinished.
            switch (BatchLogItemDto.State)
            {
                // use default case for all other BatchLogItemDTOState
                case ItemExecStateDTO.New:
                case ItemExecStateDTO.Running:
                    BatchLogItemDto.State = ItemExecStateDTO.Failed;
                    break;
            }

            // The finish time and final state are saved together in one call, after the state has
            // been normalised.
            BatchLogItemDto.FinishedAt = DateTime.Now;
            await FtxIntraService.SaveBatchLogItem(BatchLogItemDto);
            // item.State and item.DetailInfo here are the final values, because item and
            // BatchLogItemDto are the same object.
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit EbicsJob.ExecuteBatchLogItem: BatchLogItemDTO.State = \"{1}\" BatchLogItemDTO.DetailInfo = \"{2}\"", localLogGuid, item.State, item.DetailInfo);
        }
    }
}
