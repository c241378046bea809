/*
 * Updates a batch log's execution state and saves it through the intra service, writing a debug
 * log line before each save. Every state change sets the state on the passed object first, so the
 * saved log carries the new value. The helpers also build an XML detail block from a return code
 * and error text, and read the numeric advice type from an item's parameter XML.
 */
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using System.Threading.Tasks;

namespace Sellaza.Epayment.Ftx.CommModule.Common
{
    public class BatchLogUtil
    {
        public static async Task SetBatchLogDTOStateTask(LogType logType, ExecStateDTO state, BatchLogDTO batchLog, IFtxIntraService ftxIntra, IFtxLogManager ftxLogger)
        {
            batchLog.State = state;
            // Saving is left to SaveBatchLogDTOStateTask, so the debug line shows the state just
            // set.
            await SaveBatchLogDTOStateTask(logType, batchLog, ftxIntra, ftxLogger);
        }

        public static async Task SaveBatchLogDTOStateTask(LogType logType, BatchLogDTO batchLog, IFtxIntraService ftxIntra, IFtxLogManager ftxLogger)
        {
            await ftxLogger.DebugTask(logType, "Call FtxIntraService.SaveBatchLog: State = \"{0}\"", batchLog.State);
            await ftxIntra.SaveBatchLog(batchLog);
        }

        public static string GetDetailInfo(int rc, string errorText)
        {
            // Arguments 2 and 3 write the literal texts {0} and {1} back into the XML comment, so
            // only P0 and P1 receive rc and errorText. For example, rc 5 puts 5 into P0's CDATA
            // section.
            return string.Format("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>\r\n<!--Cd 48: 'Rückmeldung Kommunkationsmodul: Code: {2} ({3})' -->\r\n<TCd><Cd>48</Cd><PCt>2</PCt><PL><P0><![CDATA[{0}]]></P0><P1><![CDATA[{1}]]></P1></PL></TCd>", rc, errorText, "{0}", "{1}");
        }

        public static async Task SetNoMoreUserInteractionTask(LogType logType, BatchLogDTO batchLog, IFtxIntraService ftxIntra, IFtxLogManager ftxLogger)
        {
            await ftxLogger.DebugTask(logType, "Change BatchLogDTO.State into  ExecStateDTO.RunUnattended");
            batchLog.State = ExecStateDTO.RunUnattended;
            await ftxLogger.DebugTask(logType, "Call FtxIntraService.SaveBatchLog: State = \"{0}\"", batchLog.State);
            await ftxIntra.SaveBatchLog(batchLog);
        }

        /// <summary>
        /// logGuid is only used in the debug messages; it does not change what is saved.
        /// </summary>
        public static async Task SetContinueUserInteractionTask(LogType logType, string logGuid, BatchLogDTO batchLog, IFtxIntraService ftxIntra, IFtxLogManager ftxLogger)
        {
            await ftxLogger.DebugTask(logType, "LogGuid = \"{0}\" Change BatchLogDTO.State into  ExecStateDTO.RunAttended", logGuid);
            batchLog.State = ExecStateDTO.RunAttended;
            await ftxLogger.DebugTask(logType, "LogGuid = \"{0}\" Call FtxIntraService.SaveBatchLog: State = \"{1}\"", logGuid, batchLog.State);
            await ftxIntra.SaveBatchLog(batchLog);
        }

        public static int GetAdviceTypeCode(BatchLogItemDTO batchLogItem){
            // When the belanztype element or its value attribute is absent, the fallback "0" is
            // returned.
            string scode = XmlUtil.GetAttributeValue(batchLogItem.Parameter, "belanztype", "value", "0");
            int code = 0;
            // The TryParse result is ignored, so text that is not an integer, such as "abc",
            // yields 0.
            int.TryParse(scode, out code);
            return code;
        }
        public static string GetAdviceTypeCodeStr(BatchLogItemDTO batchLogItem){
            // Returns the raw attribute text without parsing, with the same "0" fallback.
            return XmlUtil.GetAttributeValue(batchLogItem.Parameter, "belanztype", "value", "0");
        }

    }
}
