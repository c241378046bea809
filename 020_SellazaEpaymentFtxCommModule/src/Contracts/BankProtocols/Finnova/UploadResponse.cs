/*
 * Finnova upload outcome, filled field by field and flattened by ToString into one line of quoted
 * name and value pairs, ending with one entry per payment error.
 */
using System.Collections.Generic;
using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova
{
    /// <summary>
    /// Upload outcome: the raw exchange, the file status and, where present, per-payment errors.
    /// DtaStatus is the SellazaEBanking type, not DtaStatus from this namespace.
    /// </summary>
    public class UploadResponse
    {
        public string Request { get; set; }
        public string XmlResponse { get; set; }
        public Result Result { get; set; }
        public bool IsDtaCorrectionEnabled { get; set; }
        public string FileId { get; set; }
        public string FileStatus { get; set; }
        public string RejectCode { get; set; }
        public SellazaEBanking.DtaStatus DtaStatus { get; set; }
        public List<ErrPaym> ErrPaymList { get; set; }

        /// <summary>
        /// IsDtaCorrectionEnabled, Request and XmlResponse are never printed; every other value
        /// appears only when it is set.
        /// </summary>
        public override string ToString()
        {
            var info = new StringBuilder();
            if (Result != null)
            {
                // ResultCode is an int, so it is printed whenever Result exists, for example
                // Result.ResultCode = "0", even when the description is empty.
                info.AppendFormat("Result.ResultCode = \"{0}\" ", Result.ResultCode);
                if (!string.IsNullOrEmpty(Result.ResultDescription))
                {
                    info.AppendFormat("Result.ResultDescription = \"{0}\" ", Result.ResultDescription);
                }
            }
            if (!string.IsNullOrEmpty(FileId))
            {
                info.AppendFormat("FileId = \"{0}\" ", FileId);
            }
            if (!string.IsNullOrEmpty(FileStatus))
            {
                info.AppendFormat("FileStatus = \"{0}\" ", FileStatus);
            }
            if (!string.IsNullOrEmpty(RejectCode))
            {
                info.AppendFormat("RejectCode = \"{0}\" ", RejectCode);
            }
            // DtaStatus goes through its own ToString and is wrapped in quotes.
            if (DtaStatus != null)
            {
                info.AppendFormat("\"{0}\" ", DtaStatus);
            }
            // A null or empty list adds nothing; each ErrPaym adds "Error: " followed by its own
            // text, so an entry with no fields set still adds "Error:  ".
            if (ErrPaymList != null && ErrPaymList.Count > 0)
            {
                foreach (var item in ErrPaymList)
                {
                    info.AppendFormat("Error: {0} ", item);
                }
            }
            return info.ToString();
        }
    }
}
