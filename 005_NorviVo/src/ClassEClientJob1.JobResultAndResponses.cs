/*
 * Records the job outcome once per Execute call and interprets EBICS initialisation responses for
 * downloads and uploads. SaveJobResult is guarded by jobResultSaved, which Execute clears, so the
 * first result saved in a run wins and later calls only log. The download DisplayResponseDetail
 * checks the header and body return codes and the segment data. On the last segment it writes the
 * received bytes to the job file and unpacks zips through the Zip methods. The upload overload
 * only checks return codes, and both throw when the header code fails.
 */
using System;
using System.IO;
using NorviVo.RenvonorPartnerEbics1;
namespace NorviVo
{
    internal partial class ClassEClientJob1
    {
        /// <summary>
        /// Result code saved for a failed job and for an unexpected ACK. Code 1 is saved after a
        /// successful run that has the direct-ACK flag set.
        /// </summary>
        private const int SubJobRcError = 9;
        private const int SubJobRcDownloadOk = 1;
        /// <summary>
        /// Set by the first SaveJobResult call of a run and cleared at the start of Execute.
        /// </summary>
        private bool jobResultSaved;

        /// <summary>
        /// Only the first call per Execute is stored. For example, when a sub-step has already
        /// saved code 1, a later save of code 9 from the catch in Execute only writes a log line.
        /// For a local job the flag is still set, but nothing is stored and 0 is returned.
        /// Otherwise the native call's return value is passed back.
        /// </summary>
        private int SaveJobResult(int jobRc, string jobRcText)
        {
            if (this.jobResultSaved)
            {
                WriteLog(string.Format("Information: SaveJobResult({0}, '{1}') called. But Job is already saved. --> No Action.", jobRc, jobRcText));
                return 0;
            }

            WriteLog(string.Format("Information: SaveJobResult({0}, '{1}') called.", jobRc, jobRcText));
            this.jobResultSaved = true;
            if (this.localJob_doNotSave)
            {
                return 0;
            }

            // The start time is when the object was built and the end time is now, both formatted
            // as yyyyMMddHHmmss. A null filename is sent as an empty string.
            return NorviVo.ClassNativeMethods.SaveJobResult(
                this.jobNr.ToString(),
                jobRc,
                this.jobStart.ToString("yyyyMMddHHmmss"),
                DateTime.Now.ToString("yyyyMMddHHmmss"),
                this.filenameDtaProtocol,
                jobRcText,
                string.IsNullOrEmpty(this.filename) ? string.Empty : this.filename,
                this.zvdfLog,
                string.Empty,
                "EBICS",
                this.bc);
        }

        /// <summary>
        /// Returns the body return code, with the out values taken from the parser. datasize is the
        /// final file length only when a last segment carrying data was handled, and 0 otherwise.
        /// </summary>
        private string DisplayResponseDetail(string orderType, out string transactionId, out int datasize, out int segmentNumber, out int numSegments, out bool isLastSegment, ClassResponseTypeDwnldInitialisationData responseParser, bool append)
        {
            transactionId = string.Empty;
            datasize = 0;
            string returnCodeHeader; string returnCodeHeaderText; string returnCodeBody; string transactionPhase; string dataReturnType;
            responseParser.GetResultDetails(out returnCodeHeader, out returnCodeHeaderText, out returnCodeBody, out transactionId, out transactionPhase,
                out numSegments, out segmentNumber, out isLastSegment, out dataReturnType);
            WriteLog(
                string.Format("Response Details:\r\n\tHeader RC:{0}\r\n\tHeader Report: {1}\r\n\tBdy RC: {2}\r\n\tTrans-Id: {3}\r\n\tTrans-Phase: {4}\r\n\tSegments: {5}\r\n\tSegm. #: {6}\r\n\tLast Segm: {7}\r\n\tData Len: {8}",
                    returnCodeHeader,
                    returnCodeHeaderText,
                    returnCodeBody,
                    transactionId,
                    transactionPhase,
                    numSegments,
                    segmentNumber,
                    isLastSegment ? "true" : "false",
                    dataReturnType.Length));

            // An empty or nonzero header code throws, carrying the header text. A non-numeric code
            // throws FormatException from Convert.ToInt32, while "000000" parses as 0 and passes.
            if (string.IsNullOrEmpty(returnCodeHeader) || (Convert.ToInt32(returnCodeHeader) != 0))
            {
                // ReSharper disable once FormatStringProblem
                throw new Exception(string.Format("Error: {1} (Code: {0})", returnCodeHeader, returnCodeHeaderText));
            }

            // A failing body code returns early, so no file is written and the transaction checks
            // below are skipped.
            if (string.IsNullOrEmpty(returnCodeBody) || (Convert.ToInt32(returnCodeBody) != 0))
            {
                return returnCodeBody;
            }

            // With a transaction id, segment 1 must be in the initialisation phase and later
            // segments in the transfer phase, compared case-insensitively. Both segment counts
            // must also be at least 1.
            if (!string.IsNullOrEmpty(transactionId))
            {
                if (segmentNumber == 1 && transactionPhase.ToLower() != "initialisation")
                {
                    throw new Exception(string.Format("Invalid <TransactionPhase> value: '{0}'", transactionPhase));
                }

                if (segmentNumber > 1 && transactionPhase.ToLower() != "transfer")
                {
                    throw new Exception(string.Format("Invalid <TransactionPhase> value: '{0}'", transactionPhase));
                }

                if (numSegments < 1)
                {
                    throw new Exception(string.Format("Invalid <NumSegments> value: '{0}'", numSegments));
                }

                if (segmentNumber < 1)
                {
                    throw new Exception(string.Format("Invalid <SegmentNumber> value: '{0}'", numSegments));
                }
            }

            // Only the last segment with a non-empty return type leads to file handling and a
            // size. Earlier segments return with datasize 0.
            if (!string.IsNullOrEmpty(transactionId) && isLastSegment && !string.IsNullOrEmpty(dataReturnType))
            {
                // Only a ByteArray result is written here. Any other return type still reaches the
                // length read below, so this.filename must already exist at that point.
                if (dataReturnType == "ByteArray")
                {
                    string finalDataRecipientFile = this.filename;
                    bool extractZip = false;
                    bool isZipped = responseParser.IsResultOrderByteArrayZipped();
                    FileInfo fileInfo = new FileInfo(finalDataRecipientFile);
                    string requestedFileTypeLower = fileInfo.Extension.ToLower();
                    WriteLog(string.Format("\t- Got result as 'ByteArray'; zipped: {0}; requestedFileType: {1}; orderType: {2}; bc: {3}.",
                        isZipped ? "true" : "false",
                        requestedFileTypeLower,
                        orderType,
                        this.bc));
                    if (orderType == "ZDF")
                    {
                        if (this.bc == 4835 || this.bc == 5881)
                        {
                            if (requestedFileTypeLower == ".xml")
                            {
                                finalDataRecipientFile = finalDataRecipientFile + ".zip";
                                extractZip = true;
                                WriteLog("\t- Set flag extractZip=true.");
                            }
                        }
                    }

                    // File.Create overwrites any existing file, and exactly the byte count
                    // reported by the parser is written from its array.
                    using (FileStream fs = File.Create(finalDataRecipientFile))
                    {
                        int s = 0;
                        s = responseParser.GetResultOrderByteArraySize();
                        fs.Write(responseParser.GetResultOrderByteArray(), 0, s);
                        WriteLog(string.Format("\t- Saved targetFile ({0}); resultingByteCount: {1}.", finalDataRecipientFile, s));
                        fs.Close();
                    }

                    // The forced extraction takes precedence over the parser's zipped flag.
                    if (extractZip)
                    {
                        WriteLog(string.Format("\t- ExtractZip(targetFile, '{0}', true).", this.filename));
                        this.ExtractZip(finalDataRecipientFile, this.filename, true);
                    }
                    else if (isZipped)
                    {
                        // A requested .zip keeps the archive exactly as received. Any other
                        // extension replaces the file with extracted content: a concatenation for
                        // bc 230 ZK5 jobs without the direct-ACK flag, and a list of extracted
                        // paths otherwise.
                        switch (requestedFileTypeLower)
                        {
                            case ".zip":
                                WriteLog("\t- No change of original file.");
                                break;
                            case ".txt":
                            case ".csv":
                            default:
                                if (this.bc == 230 && orderType == "ZK5" && this.isUbsEbicsKeyDirect == 0)
                                {
                                    WriteLog("\t- Change of original file: ExtractZipArchiveWithEsr().");
                                    this.ExtractZipArchiveWithEsr(finalDataRecipientFile);
                                }
                                else
                                {
                                    WriteLog("\t- Change of original file: ExtractZipArchive().");
                                    this.ExtractZipArchive(finalDataRecipientFile);
                                }

                                break;
                        }
                    }
                }

                FileInfo newFileInfo = new FileInfo(this.filename);
                // FileInfo.Length is a long, so Convert.ToInt32 throws OverflowException for a
                // file larger than int.MaxValue bytes.
                datasize = Convert.ToInt32(newFileInfo.Length);
            }

            return returnCodeBody;
        }

        /// <summary>
        /// Upload counterpart. It logs the parser's codes, throws on an empty or nonzero header
        /// code and returns the body code. datasize is always 0 and ebicsVersion is not read.
        /// </summary>
        private string DisplayResponseDetail(string orderType, out string transactionId, out int datasize, // ReSharper disable once UnusedParameter.Local
            ClassResponseTypeUpldInitialisationData responseParser, string ebicsVersion)
        {
            string returnCodeHeader, returnCodeHeaderText, returnCodeBody, transactionPhase;
            responseParser.GetResultDetails(out returnCodeHeader, out returnCodeHeaderText, out returnCodeBody, out transactionId, out transactionPhase);
            datasize = 0;
            WriteLog(
                string.Format("Response Details:\r\n\tHeader RC:{0}\r\n\tHeader Report: {1}\r\n\tBdy RC: {2}\r\n\tTrans-Id: {3}\r\n\tTrans-Phase: {4}",
                    returnCodeHeader,
                    returnCodeHeaderText,
                    returnCodeBody,
                    transactionId,
                    transactionPhase));

            if (string.IsNullOrEmpty(returnCodeHeader) || (Convert.ToInt32(returnCodeHeader) != 0))
            {
                // ReSharper disable once FormatStringProblem
                throw new Exception(string.Format("Error: {1} (Code: {0})", returnCodeHeader, returnCodeHeaderText));
            }

            if (!string.IsNullOrEmpty(returnCodeBody))
            {
                // Only the conversion's exception matters here: a non-numeric body code throws
                // FormatException before anything is returned.
                Convert.ToInt32(returnCodeBody);
            }

            return returnCodeBody;
        }
    }
}
