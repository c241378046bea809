/*
 * Holds files alongside a count. Nothing here keeps NumberOfFiles equal to DxFiles.Count, so both
 * must be set.
 */
using System.Collections.Generic;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files
{
    public class DxFileResponse
    {
        public int NumberOfFiles { get; set; }
        public List<DxFile> DxFiles { get; set; }
    }
}
