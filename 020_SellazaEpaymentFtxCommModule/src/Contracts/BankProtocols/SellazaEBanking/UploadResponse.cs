/*
 * Holds the outcome of an upload: the request and raw XML reply, a result, a correction flag, file
 * ID, status and reject code, payment counters and the failed payments. ToString builds one log
 * line from the parsed parts only. The request, the reply and the flag are not written.
 */
using System.Collections.Generic;
using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking
{
    public class UploadResponse
    {

        public string Request { get; set; }

        public string XmlResponse { get; set; }

        public Result Result { get; set; }

        public bool IsDtaCorrectionEnabled { get; set; }

        public string FileId { get; set; }

        public string FileStatus { get; set; }

        public string RejectCode { get; set; }

        public DtaStatus DtaStatus { get; set; }

        public List<ErrPaym> ErrPaymList { get; set; }

        public override string ToString()
        {
            StringBuilder strBld = new StringBuilder();
            // The result code is printed whenever Result exists, and its description only when it
            // is non-empty. The other strings appear only when non-empty. For example, FileId "F1"
            // alone gives FileId = "F1" followed by a space.
            if (Result != null)
            {
                strBld.AppendFormat("Result.ResultCode = \"{0}\" ", Result.ResultCode);
                if (!string.IsNullOrEmpty(Result.ResultDescription))
                {
                    strBld.AppendFormat("Result.ResultDescription = \"{0}\" ", Result.ResultDescription);
                }
            }
            if (!string.IsNullOrEmpty(FileId))
            {
                strBld.AppendFormat("FileId = \"{0}\" ", FileId);
            }
            if (!string.IsNullOrEmpty(FileStatus))
            {
                strBld.AppendFormat("FileStatus = \"{0}\" ", FileStatus);
            }
            if (!string.IsNullOrEmpty(RejectCode))
            {
                strBld.AppendFormat("RejectCode = \"{0}\" ", RejectCode);
            }
            if (DtaStatus != null)
            {
                // The counters' text is wrapped in one more pair of quotes around values that are
                // already quoted. Each failed payment then follows as Error: plus its own text.
                strBld.AppendFormat("\"{0}\" ", DtaStatus);
            }
            if (ErrPaymList != null && ErrPaymList.Count > 0)
            {
                foreach (ErrPaym error in ErrPaymList)
                {
                    strBld.AppendFormat("Error: {0} ", error);
                }
            }
            return strBld.ToString();
        }
    }
}
