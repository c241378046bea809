using System.Runtime.InteropServices;
using System.Text;

namespace NorviVo
{
    /// <summary>
    /// The native FTX host (Renvonor), which starts NorviVo for a job and keeps its results and
    /// contracts, and kernel32's INI file reader.
    /// </summary>
    internal static class ClassNativeMethods
    {
        private const string FtxHost = "Renvonor";

        /// <summary>
        /// Records the result of job jobNr; times are "yyyyMMddHHmmss".
        /// </summary>
        [DllImport(FtxHost)]
        internal static extern int SaveJobResult(string jobNr, int jobRc, string jobStart, string jobEnd, string protocolFile, string jobRcText,
            string filename, string logFile, string reserved, string protocol, int bc);

        /// <summary>
        /// The host's state of the running EBICS job; 3 while the host is still working on it.
        /// </summary>
        [DllImport(FtxHost)]
        internal static extern int GetEbicsJobState();

        /// <summary>
        /// Registers the contract of folder dbDir with the host; the host writes its answer into
        /// result.
        /// </summary>
        [DllImport(FtxHost)]
        internal static extern int FTX_AddContract(string dbDir, int contractType, string bankName, string bankOrt, string tlnName, string tlnVorname,
            string reserved1, string reserved2, string reserved3, StringBuilder result);

        [DllImport(FtxHost)]
        internal static extern int SetEbicsContractDetails(string bankName, string tlnName, string tlnVorname);

        /// <summary>
        /// The ANSI entry point, under the name that resolves to it on Windows and to the
        /// replacement in stubs/kernel32 elsewhere.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        internal static extern int GetPrivateProfileStringA(string section, string key, string defaultValue, StringBuilder retVal, int size, string filePath);
    }
}
