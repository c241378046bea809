/*
 * Sobaco ESR file list answer; Result is created on construction, while EsrFileList starts null
 * and needs a null check before it is enumerated.
 */
using System.Collections.Generic;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco
{
    public class EsrFileListResponse
    {
        public EsrFileListResponse()
        {
            Result = new Result();
        }
        public Result Result { get; set; }
        public List<string> EsrFileList { get; set; }
    }
}
