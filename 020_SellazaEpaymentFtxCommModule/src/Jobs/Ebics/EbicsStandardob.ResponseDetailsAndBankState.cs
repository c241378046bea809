/*
 * Reads the result of a download initialisation response, checks its return codes and segment
 * values, and on a final segment stores the payload as a new file record. The bank-specific
 * branches decide how the payload is written: decoded from base64, re-encoded from an XML string,
 * or written as plain text with optional acknowledgement parsing and renaming. The stored size
 * then decides whether the record is kept or deleted. Three further methods move the contract's
 * initialisation state after INI, HIA and HPB results and save the contract only when the state
 * changed.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Response;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics
{
    public partial class EbicsStandardob : JobBase
    {
        /// <summary>
        /// Returns transaction and segment data plus the body return code; throws on a failing
        /// header code or inconsistent segment values, and writes a file only for the last segment
        /// of a transaction that carries data.
        /// </summary>
        async Task<DisplayRespDetRc> DisplayResponseDetRc(ResponseTypeDwnldInitialisationData responseParser, string orderType)
        {
            // Neutral defaults make sure the early return for a failing body code still hands back
            // defined values for every field the parser did not fill.
            var ret = new DisplayRespDetRc
                      {
                          TransactionId = string.Empty,
                          Datasize = 0,
                          SegmentNumber = 0,
                          NumSegments = 0,
                          IsLastSegment = false,
                          ReturnString = string.Empty,
                          Ack = null
                      };

            string headerReturnCode;
            string headerReportText;
            string bodyReturnCode;
            string transId;
            string transactionPhase;
            int numSegments;
            int segmentNumber;
            bool lastSegment;
            string dataEncrypted;

            // All values come from the parser in one call; only four of them are copied into the
            // result, the rest drive the checks below.
            responseParser.GetResultDetails(
                                            out headerReturnCode,
                                            out headerReportText,
                                            out bodyReturnCode,
                                            out transId,
                                            out transactionPhase,
                                            out numSegments,
                                            out segmentNumber,
                                            out lastSegment,
                                            out dataEncrypted);
            ret.TransactionId = transId;
            ret.SegmentNumber = segmentNumber;
            ret.NumSegments = numSegments;
            ret.IsLastSegment = lastSegment;

            // Logging happens before any check, so responses that are rejected below are still
            // recorded.
            await FtxLogger.InfoTask(LogType,
                                     "Response Details:\r\n\tHeader RC:{0}\r\n\tHeader Report: {1}\r\n\tBdy RC: {2}\r\n\tTrans-Id: {3}\r\n\tTrans-Phase: {4}\r\n\tSegments: {5}\r\n\tSegm. #: {6}\r\n\tLast Segm: {7}\r\n\tData Len: {8}",
                                     headerReturnCode,
                                     headerReportText,
                                     bodyReturnCode,
                                     ret.TransactionId,
                                     transactionPhase,
                                     numSegments,
                                     ret.SegmentNumber,
                                     ret.IsLastSegment ? "true" : "false",
                                     dataEncrypted.Length);

            // An empty or non-zero header code aborts with the report text. For example, code
            // "091002" gives "Error: <report> (Code: 091002)". A non-numeric code makes
            // Convert.ToInt32 throw a FormatException instead.
            if (string.IsNullOrEmpty(headerReturnCode) || Convert.ToInt32(headerReturnCode) != 0)
            {
                throw new Exception(string.Format("Error: {1} (Code: {0})", headerReturnCode, headerReportText));
            }

                // Body <ReturnCode>
            if (string.IsNullOrEmpty(bodyReturnCode) || Convert.ToInt32(bodyReturnCode) != 0)
            {
                // A non-zero body code is returned to the caller rather than thrown; the
                // transaction fields are already set and no file is created.
                ret.ReturnString = bodyReturnCode;
                return ret;
            }

            // Segment checks apply only when the response names a transaction.
            if (!string.IsNullOrEmpty(ret.TransactionId))
            {
                // The first segment must be in the initialisation phase; the ToLower call makes
                // the comparison ignore case.
                if (ret.SegmentNumber == 1 && transactionPhase.ToLower() != "initialisation")
                {
                    throw new Exception(string.Format("Invalid <TransactionPhase> value: '{0}'", transactionPhase));
                }

                // Every later segment must be in the transfer phase; segment number 0 passes both
                // phase checks but is rejected further down.
                if (ret.SegmentNumber > 1 && transactionPhase.ToLower() != "transfer")
                {
                    throw new Exception(string.Format("Invalid <TransactionPhase> value: '{0}'", transactionPhase));
                }

                if (numSegments < 1)
                {
                    throw new Exception(string.Format("Invalid <NumSegments> value: '{0}'", numSegments));
                }

                if (ret.SegmentNumber < 1)
                {
                    throw new Exception(string.Format("Invalid <SegmentNumber> value: '{0}'", ret.SegmentNumber));
                }
            }

            // Reaches the file step only when all three hold: there is a transaction id, this is
            // the last segment, and the data is non-empty.
            if (!(string.IsNullOrEmpty(ret.TransactionId) || (!ret.IsLastSegment)
                  || string.IsNullOrEmpty(dataEncrypted)))
            {
                // Name and extension depend on the batch item type; the same name and fixed folder
                // are passed both as original and as stored values.
                var jobInfo = GetJobFilenameDefault(BatchLogItemDto.Type);
                var fileName = jobInfo.FileName;
                const string DefaultFilePath = @"c:\recData";

                var fileExt = jobInfo.Extension;

                // The file record is created first and registered with the batch item, and its
                // content is written afterwards at the path the service returns.
                var fileId = await
                             FtxIntraService.CreateEmptyFile(_contract.Contract.Id,
                                                             BatchLogItemDto.Id,
                                                             fileName,
                                                             DefaultFilePath,
                                                             fileName,
                                                             DefaultFilePath,
                                                             fileExt);

                BatchLogItemDto.FileIds.Add(fileId);
                var filePath = await FtxIntraService.GetFilePath(fileId);
                var currentFileName = filePath;

                // For these two banks a ZD1 payload is base64 text; invalid base64 throws a
                // FormatException that leaves the method.
                if (orderType == "ZD1"
                    && (_contract.Contract.BankId == "4835"
                        || _contract.Contract.BankId == "5881"))
                {
                    // Order type ZD1 for these banks: data response is base64 encoded
                    var stream = new MemoryStream(Convert.FromBase64String(dataEncrypted));
                    await _fileManager.CopyStreamToLocalStorage(stream, currentFileName, true);
                }
                else if (dataEncrypted.Length > 19
                         && dataEncrypted.Substring(0, 19) == "<?xml version=\"1.0\"")
                {
                    // For status report we need to convert the string because '£' sign is converted to '?'
                    var latin = Encoding.GetEncoding("ISO-8859-1");

                    // Passing the XML text through ISO-8859-1 replaces every character outside
                    // that range with the encoder's replacement before it is appended.
                    var utf8 = Encoding.UTF8;
                    var encodedBytes = utf8.GetBytes(dataEncrypted);
                    var convertedBytes = Encoding.Convert(utf8, latin, encodedBytes);
                    var convertedToString = latin.GetString(convertedBytes, 0, convertedBytes.Length);

                    await _fileManager.AppendText(currentFileName, convertedToString);
                }
                else
                {
                    // Any other payload is written unchanged as text.
                    await _fileManager.AppendText(currentFileName, dataEncrypted);

                    if (_contract.Contract.BankId == "230")
                    {
                        // Errors in the acknowledgement handling are caught and only logged in the
                        // finally block, so the already written file is still measured and kept or
                        // deleted below.
                        Exception exceptionThrown = null;
                        try
                        {
                            string originalFileName = string.Empty;
                            string unzippedFileName = string.Empty;

                            if (BatchLogItemDto.Type == SessionTypeDTO.InAck)
                            {
                                // The acknowledgement is parsed from the raw payload, and its
                                // sequence number and confirmation form the new name; for example,
                                // sequence 12 with confirmation "ACK" gives "Ack12.ACK".
                                ret.Ack = new UbsAck(dataEncrypted);
                                originalFileName = string.Format("Ack{0}.{1}", ret.Ack.SeqNumber, ret.Ack.MsgConfirm);
                                await FtxIntraService.SetOrigName(fileId, originalFileName, originalFileName);

                                // The path is fetched again because renaming the record can change
                                // where the service expects the file.
                                filePath = await FtxIntraService.GetFilePath(fileId);
                                unzippedFileName = filePath;

                                bool originalFileExists = await _specificPlatform.FileManager.Exists(currentFileName);
                                bool unzippedFileExists = await _specificPlatform.FileManager.Exists(unzippedFileName);
                                // The move happens only if the written file exists and the target
                                // does not, so an existing file at the new path is never
                                // overwritten.
                                if (originalFileExists && !unzippedFileExists)
                                {
                                    await _specificPlatform.FileManager.MoveFile(currentFileName, unzippedFileName);
                                }

                                currentFileName = unzippedFileName;
                            }
                        }
                        catch (Exception exception)
                        {
                            exceptionThrown = exception;
                            // A half-built acknowledgement is discarded so callers see either a
                            // complete one or none.
                            ret.Ack = null;
                        }
                        finally
                        {
                            if (exceptionThrown != null)
                            {
                                await FtxLogger.FatalExceptionTask(LogType, exceptionThrown, "Exception in EbicsJob.DisplayResponseDetail");
                            }
                        }
                    }
                }

                var fileInfo = await FtxIntraService.GetFileInfo(fileId);
                // The size comes from the stored record, not from the payload string; a size above
                // int range makes Convert.ToInt32 throw an OverflowException.
                ret.Datasize = Convert.ToInt32(fileInfo.OriginalFileSize);

                if (ret.Datasize > 0)
                {
                    await FtxIntraService.UpdateFile(fileId);
                }
                else
                {
                    // A record with zero size is removed rather than kept as an empty download.
                    await DeleteFile(fileId);
                }

                fileId = default(Guid);
                currentFileName = null;
            }

            // On success the body return code is passed back as it was received.
            ret.ReturnString = bodyReturnCode;
            return ret;
        }

        /// <summary>
        /// Logs only header and transaction fields and returns the logger's result; no checks are
        /// made here.
        /// </summary>
        async Task<bool> DisplayResponseDetail(string headerReturnCode, string headerReportText, string bodyReturnCode, string transId, string transactionPhase)
        {
            return await FtxLogger.InfoTask(LogType, "Response Details:\r\n\tHeader RC:{0}\r\n\tHeader Report: {1}\r\n\tBdy RC: {2}\r\n\tTrans-Id: {3}\r\n\tTrans-Phase: {4}",
                                     headerReturnCode, headerReportText, bodyReturnCode, transId, transactionPhase);
        }

        /// <summary>
        /// A success always sets InitSent. A failure is recorded only while the state is still Start;
        /// in any other state nothing is changed or saved.
        /// </summary>
        protected async Task CheckBankStateWithIni(bool isOk)
        {

            // A success overwrites any state, including a later one, so a repeated successful INI
            // sets the state back to InitSent.
            if (isOk)
            {
                _contract.InitState = EbicsBaseContractDTO.EbicsInitState.InitSent;
            }
            else if (_contract.InitState == EbicsBaseContractDTO.EbicsInitState.Start)
            {
                _contract.InitState = EbicsBaseContractDTO.EbicsInitState.InitSendFailed;
            }
            else
            {
                // problem
                return;
            }
            // Reached only when the state was changed above.
            await FtxIntraService.SaveContract(_contract);
        }

        /// <summary>
        /// A success always sets ClientKeysSent. A failure is recorded only when the state is InitSent, so
        /// it is never applied before INI has succeeded.
        /// </summary>
        protected async Task CheckBankStateWithHia(bool isOk)
        {
            if (isOk)
            {
                // As with INI, a success replaces whatever state the contract was in.
                _contract.InitState = EbicsBaseContractDTO.EbicsInitState.ClientKeysSent;
            }
            else if (_contract.InitState == EbicsBaseContractDTO.EbicsInitState.InitSent)
            {
                _contract.InitState = EbicsBaseContractDTO.EbicsInitState.ClientKeysSendFailed;
            }
            else
            {
                // problem
                return;
            }
            // Saved only after one of the two state changes above.
            await FtxIntraService.SaveContract(_contract);
        }

        /// <summary>
        /// A success always sets BankKeysReceived. A failure is recorded only when the state is
        /// KeyLetterSent; in any other state the contract is left untouched.
        /// </summary>
        protected async Task CheckBankStateWithHpb(bool isOk)
        {
            if (isOk)
            {
                // A success replaces any earlier state, including a failed receive.
                _contract.InitState = EbicsBaseContractDTO.EbicsInitState.BankKeysReceived;
            }
            else if (_contract.InitState == EbicsBaseContractDTO.EbicsInitState.KeyLetterSent)
            {
                _contract.InitState = EbicsBaseContractDTO.EbicsInitState.BankKeysReceiveFailed;
            }
            else
            {
                // problem
                return;
            }
            // Saved only after one of the two state changes above.
            await FtxIntraService.SaveContract(_contract);
        }
    }
}
