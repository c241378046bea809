/*
 * Links a file's GUID to its full path.
 */
using System;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO
{
    public class CommModuleFileInfo
    {
        public Guid FileId { get; set; }
        public string FullFilePath { get; set; }
    }
}
