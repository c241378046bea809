using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using ZalviRia.ServiceContracts;

namespace ZalviRia.Mbsip {

    /// <summary>
    /// Thin async facade over MbsipClientEngine. Every operation catches and logs its exceptions
    /// and reports failure through its return value instead of throwing, so callers must check the
    /// result.
    /// </summary>
    public class MbsipManager : IMbsipManager {

        /// <summary>
        /// Singleton client engine
        /// </summary>
        private MbsipClientEngine _MbsipClientEngine;

        /// <summary>
        /// Instance of Logger
        /// </summary>
        private ILogger _Ilogger;

        /// <summary>
        /// Method initializes the class
        /// </summary>
        /// <param name="TurnOnAdvancedLogging">Boolean if to turn ON Advanced Logging for MBSIP protocol and TCP connection</param>
        /// <param name="ForceCertificateIsValid">Boolean if Wether to Check whether SSL certificate presented by server is valid</param>
        /// <param name="logger">Custom IOC Logger interface injected</param>
        public async Task<bool> Initialize(bool TurnOnAdvancedLogging, bool ForceCertificateIsValid, ILogger logger) {
            bool success = false;

            // The logger goes into the instance field and into the static LoggerCS. Static helpers
            // such as MbsipUtil log through LoggerCS, so the last Initialize call decides where
            // every log line goes.
            _Ilogger = logger;
            LoggerCS._Ilogger = logger;

            try {
                // Each Initialize builds a new engine and drops the previous one without
                // disconnecting it, so call DisConnectTcpSsl first when re-initializing.
                _MbsipClientEngine = new MbsipClientEngine();
                _MbsipClientEngine.ForceCertificateIsValid = ForceCertificateIsValid;
                _MbsipClientEngine.TurnOnAdvancedLogging = TurnOnAdvancedLogging;

                success = true;
            }
            catch (Exception ex) {
                LoggerCS.Logs_Exception(ex.ToString());
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Connects the client to an arbitrary hostName[IP address or domenname] and port
        /// In EBICS model a hostname and port of a MBSIP-BDS server typically will be supplied by ASPSP
        /// </summary>
        /// <param name="hostName">HostName of the server[IP address or domenname]</param>
        /// <param name="port">port of the server</param>
        /// <returns>Returns success state of the operation</returns>
        public async Task<bool> ConnectTcpSsl(string hostName, int port) {
            bool success = false;
            try {
                // Before a successful Initialize the engine is null, and every operation then
                // reports false without raising an error.
                if (this._MbsipClientEngine != null) {
                    success = _MbsipClientEngine.ConnectTcpSsl(hostName, port);
                }
            }
            catch (Exception ex) {
                LoggerCS.Logs_Exception(ex.ToString());
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Disconnects the client from "current" MBSIP-BDS server
        /// </summary>
        /// <returns>Returns success state of the operation</returns>
        public async Task<bool> DisConnectTcpSsl() {
            bool success = false;
            try {
                // A missing engine still counts as a successful disconnect, so this returns true
                // even if Initialize was never called.
                if (this._MbsipClientEngine != null) {
                    _MbsipClientEngine.DisConnectTcpSsl();
                }

                // Success here only means no exception was thrown. The engine's disconnect returns
                // no status.
                success = true;
            }
            catch (Exception ex) {
                LoggerCS.Logs_Exception(ex.ToString());
                success = false;
            }

            return success;
        }

        /// <summary>
        /// MBSIP ConnectCRT command, using simplified authentication and issuing client certificate
        /// Called after successfull ConnectTcpSsl();
        /// </summary>
        /// <param name="serverId">Server ID</param>
        /// <param name="userId">User ID of Client</param>
        /// <param name="password">Password for connection</param>
        /// <returns>Returns the state of success of the operation</returns>
        public async Task<bool> AggregateConnectMbsip(string serverId, string userId, string password) {
            bool success = false;
            try {
                if (this._MbsipClientEngine != null) {
                    success = _MbsipClientEngine.AggregateConnectMbsip(serverId, userId, password);
                }
            }
            catch (Exception ex) {
                LoggerCS.Logs_Exception(ex.ToString());
                success = false;
            }
            return success;
        }

        /// <summary>
        /// MBSIP ConnectCRT command, using simplified authentication and issuing client certificate
        /// Called after successfull ConnectTcpSsl();
        /// </summary>
        /// <param name="serverId">Server ID</param>
        /// <param name="userId">User ID of Client connecting</param>
        /// <returns>Returns the success state of the operation</returns>
        public async Task<bool> AggregateConnectMbsip2(string serverId, string userId, string PasswordFixedPart, string PasswordDynamicPart, string PasswordSessionId) {
            bool success = false;
            try {
                if (this._MbsipClientEngine != null) {
                    success = _MbsipClientEngine.AggregateConnectMbsip2(serverId, userId, PasswordFixedPart, PasswordDynamicPart, PasswordSessionId);
                }
            }
            catch (Exception ex) {
                LoggerCS.Logs_Exception(ex.ToString());
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Method to Disconnect an already connected MBSIP client 
        /// </summary>
        /// <returns>Status of the operation</returns>
        public async Task<bool> AggregateDisConnectMbsip() {
            bool success = false;

            try {
                // Returns false when no engine exists, unlike DisConnectTcpSsl, which reports true
                // in that case.
                if (this._MbsipClientEngine != null) {
                    success = _MbsipClientEngine.AggregateDisConnectMbsip();
                }
            }
            catch (Exception ex) {
                LoggerCS.Logs_Exception(ex.ToString());
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Method send a file to a MBSIP-BDS server over an "already connected" connection
        /// It is critical before using the method, that a successfull call to ConnectTcpSsl() have been made
        /// </summary>
        /// <param name="FileBytes">File Bytes</param>
        /// <returns>Returns the status of the operation and returns the name of the file on server</returns>
        public async Task<IMbsipResults01> AggregateSendFile(byte[] FileBytes) {
            // The result object is built even when there is no engine, giving Success false and a
            // null FileName. It stays null only if an exception is thrown, so callers must handle
            // a null result too.
            bool success = false;
            string FileName = null;

            MbsipResults01 res = null;
            try {
                if (this._MbsipClientEngine != null) {
                    success = _MbsipClientEngine.AggregateSendFile(FileBytes, out FileName);
                }

                res = new MbsipResults01 { 
                    Success = success,
                    FileName = FileName
                };
            }
            catch (Exception ex) {
                // On an exception res stays null; setting success here has no effect on what is
                // returned.
                LoggerCS.Logs_Exception(ex.ToString());
                success = false;
            }
            return res;
        }

        /// <summary>
        /// Method to receive a file from a MBSIP-BDS server over an "already connected" connection
        /// It is critical before using the method, that a successfull call to ConnectTcpSsl() have been made
        /// 
        /// </summary>
        /// <param name="fileName">Filename of file to download</param>
        /// <returns>Returns status of the operation, Contents of downloaded file and Last error code</returns>
        public async Task<IMbsipResults02> AggregateReceiveFile(string fileName) {
            // When the engine is missing, the result carries null FileBytes and a null
            // LastErrorCode alongside Success false.
            bool success = false;
            byte[] FileBytes = null;

            MbsipResults02 res = null;
            string LastErrorCode = null;
            try {
                if (this._MbsipClientEngine != null) {
                    success = _MbsipClientEngine.AggregateReceiveFile(fileName, out FileBytes, out LastErrorCode);
                }
                
                res = new MbsipResults02 { 
                    Success = success,
                    FileBytes = FileBytes,
                    LastErrorCode = LastErrorCode
                };
            }
            catch (Exception ex) {
                // An exception returns null, not a result with Success false.
                LoggerCS.Logs_Exception(ex.ToString());
                success = false;
            }
            return res;
        }

        /// <summary>
        /// Method to send a MULTIPLE files to a MBSIP-BDS server over an "already connected" connection
        /// It is critical before using the method, that a successfull call to ConnectTcpSsl() have been made
        /// 
        /// </summary>
        /// <param name="listOfFiles">A LIST Of Byte Arrays Of TARGET FILES, each element on the list is a separate file to store seperatelly</param>
        /// <returns>Returns status of the operation, Filenames on the server, list of NEW filenames are allocated for the multiple target files, and SessionIds for the files store on server</returns>
        public async Task<IMbsipResults03> AggregateSendMultipleFiles(List<byte[]> listOfFiles) {
            // FileNames and sessionId stay null unless the engine sets them through its out
            // parameters.
            bool success = false;
            List<string> FileNames = null;

            string sessionId = null;
            MbsipResults03 res = null;

            try {
                if (this._MbsipClientEngine != null) {
                    success = _MbsipClientEngine.AggregateSendMultipleFiles(listOfFiles, out FileNames, out sessionId);
                }

                res = new MbsipResults03 { 
                    Success = success,
                    FileNames = FileNames,
                    sessionId = sessionId
                };
            }
            catch (Exception ex) {
                // An exception returns null rather than a failed result object.
                LoggerCS.Logs_Exception(ex.ToString());
                success = false;
            }
            return res;
        }

        /// <summary>
        /// 
        /// Method to receive MULTIPLE files from a MBSIP-BDS server over an "already connected" connection
        /// It is critical before using the method, that a successfull call to ConnectTcpSsl() have been made
        /// Different ways are implmeneted for the retrieval of files, depending of the server capabilities
        /// 
        /// 
        /// </summary>
        /// <param name="AutomaticSessionIdDetection">Flag to TRY AGGREGATE DOWNLOADING all files in a given session</param>
        /// <param name="ManualyAssignedSessionId">used in conjunction with AutomaticSessionIdDetection = OFF to download ALL files IN A SINGLE SESSSION</param>
        /// <param name="LowerRange">used in conjunction with AutomaticSessionIdDetection = ON to constrain the lower range of files to download over the alphabetically arranged file directory</param>
        /// <param name="UpperRange">used in conjunction with AutomaticSessionIdDetection = ON to constrain the lower range of files to download over the alphabetically arranged file directory</param>
        /// <returns>Returns status of the operation, Contents of downloaded multiple files, Number of Downloaded files, Last error codes</returns>
        public async Task<IMbsipResults04> AggregateReceiveMultipleFiles(bool AutomaticSessionIdDetection, string ManualyAssignedSessionId, int LowerRange, int UpperRange) {
            MbsipResults04 res = null;
            bool success = false;

            List<string> ListOfReceivedFileNames = null;
            List<byte[]> ListOfReceivedFileBytes = null;
            // Stays 0 when there is no engine, so a zero count alone does not tell "no files"
            // apart from "not initialized".
            int NumberOfFilesDownloaded = 0;
            string LastErrorCode = null;

            try {
                if (this._MbsipClientEngine != null) {
                    // Which of ManualyAssignedSessionId or LowerRange/UpperRange applies depends
                    // on AutomaticSessionIdDetection. All four values are passed through unchanged
                    // either way.
                    success = _MbsipClientEngine.AggregateReceiveMultipleFiles(
                        AutomaticSessionIdDetection, 
                        ManualyAssignedSessionId, 
                        LowerRange, 
                        UpperRange, 
                        out ListOfReceivedFileNames, 
                        out ListOfReceivedFileBytes, 
                        out NumberOfFilesDownloaded, 
                        out LastErrorCode
                    );
                }
                res = new MbsipResults04 { 
                    Success = success,
                    ListOfReceivedFileNames = ListOfReceivedFileNames,
                    ListOfReceivedFileBytes = ListOfReceivedFileBytes,
                    NumberOfFilesDownloaded = NumberOfFilesDownloaded,
                    LastErrorCode = LastErrorCode
                };
            }
            catch (Exception ex) {
                // An exception returns null rather than a failed result object.
                LoggerCS.Logs_Exception(ex.ToString());
                success = false;
            }
            return res;
        }

        /// <summary>
        /// Method just for TEST PURPOOSES TO SEE IF SERVICE NO CURRUPTED
        /// Sample Method to test the reachability and simple operation of the Web Service
        /// stub reacability
        /// </summary>
        /// <param name="input">the input to echo</param>
        /// <returns>Returns the input param postfixed by some text</returns>
        public string PingTest(string input) {
            // Needs no connection or Initialize call, so it only checks that the service itself
            // answers.
            return "Input was: " + input;
        }
    }

    /// <summary>
    /// Plain field carriers filled in by MbsipManager. Any field may be null when the engine did
    /// not set it.
    /// </summary>
    public class MbsipResults01 : IMbsipResults01 {
    }
    public class MbsipResults02 : IMbsipResults02 {
    }
    public class MbsipResults03 : IMbsipResults03 {
    }
    public class MbsipResults04 : IMbsipResults04 {
        public List<string> ListOfReceivedFileNames;
        public List<byte[]> ListOfReceivedFileBytes;
        public int NumberOfFilesDownloaded;
        public string LastErrorCode;
    }
}
