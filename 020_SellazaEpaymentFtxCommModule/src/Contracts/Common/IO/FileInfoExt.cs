/*
 * Pairs a file GUID with its FileInfoDTO metadata and raw content bytes.
 */
using System;
using Sellaza.Epayment.Ftx.DataContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO
{
    public class FileInfoExt
    {
        public Guid FileId { get; set; }
        public FileInfoDTO FtxFileInfo { get; set; }
        public byte[] ContentBytes { get; set; }
    }
}
