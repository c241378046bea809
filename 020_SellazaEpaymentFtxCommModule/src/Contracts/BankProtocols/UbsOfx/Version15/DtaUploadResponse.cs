/*
 * Response holder for a DTA upload, with helper types for a code and message pair and for three
 * integer counts.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15
{
    public class DtaUploadResponse
    {
        /// <summary>
        /// Result is created here, so it is not null on a new object.
        /// </summary>
        public DtaUploadResponse()
        {
            Result = new Result();
        }

        public Result Result { get; set; }
        
        public string XmlResponse { get; set; }

        public string UbsDtaFileName { get; set; }

        public BillPayMsgSrsV2 BillPayMsgSrsV2 { get; set; }

        public PmTprCsTs PmTprCsTs { get; set; }
    }


    public class BillPayMsgSrsV2
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }

    public class PmTprCsTs
    {
        public int UbsDtaNumberOk { get; set; }
        public int UbsDtaNumberBad { get; set; }
        public int UbsDtaNumberChanged { get; set; }
    }
}
