/*
 * Holds results for the four Aggregate transfer calls of IMbsipManager: send file, receive file,
 * send multiple files and receive multiple files. Each result carries a Success flag.
 */
namespace ZalviRia.ServiceContracts
{
    using System.Collections.Generic;

    public class IMbsipResults01
    {
        public bool Success;
        public string FileName;
    }

    public class IMbsipResults02
    {
        public bool Success;
        public byte[] FileBytes;
        public string LastErrorCode;
    }

    public class IMbsipResults03
    {
        public bool Success;
        public List<string> FileNames;
        public string sessionId;
    }

    public class IMbsipResults04
    {
        public bool Success;
        /// <summary>
        /// IMbsipResults04 exposes only Success publicly; its other fields are private.
        /// </summary>
        private List<string> ListOfReceivedFileNames;
        private List<byte[]> ListOfReceivedFileBytes;
        private int NumberOfFilesDownloaded;
        private string LastErrorCode;
    }
}
