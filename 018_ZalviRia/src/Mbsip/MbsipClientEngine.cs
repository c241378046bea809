/*
 * Runs a client session of a line-based command protocol over TLS. ConnectTcpSsl opens a TCP
 * socket and a TLS 1.2 stream. The Aggregate methods chain protocol commands: login, file upload
 * and download, certificate fetch and logout. The RunCommand overloads write each command line and
 * parse the server's replies through ReadInMbsipReplay. All I/O goes through the single
 * _sslStream, so calls must run one at a time: ConnectTcpSsl, then AggregateConnectMbsip, then
 * transfers, then AggregateDisConnectMbsip and DisConnectTcpSsl. The static COMPRESS_LIMIT, set
 * during login, picks the file-body format for every instance, and failures are logged and
 * returned as false rather than thrown.
 */
using System;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;

namespace ZalviRia.Mbsip
{
	/// <summary>
	/// Holds one TLS connection and its receive buffer, so an instance serves one session at a
	/// time; nothing here locks, and interleaved calls would mix bytes of different commands on the
	/// same stream.
	/// </summary>
	internal class MbsipClientEngine
	{
		/// <summary>
		/// Scratch buffer shared by both line readers and overwritten on every line, which caps a
		/// reply line at RX_BUFFER_SIZE bytes.
		/// </summary>
		private byte[] _Rx_buffer = new byte[RX_BUFFER_SIZE];

		/// <summary>
		/// Set by ConnectTcpSsl and cleared on failure or disconnect; every Aggregate method checks
		/// it, together with _TcpClient.Connected, before sending anything.
		/// </summary>
		private SslStream _sslStream;
		private TcpClient _TcpClient;

		/// <summary>
		/// When true, ValidateServerCertificate accepts a server certificate even if the platform
		/// reported policy errors for it.
		/// </summary>
		public bool ForceCertificateIsValid = false;

		private const int RX_BUFFER_SIZE = 4096;

		#region --- compressScript commands ---

		private const int CHAR_LF = 0x0a; //linefeed, ascii code is 10
		private const int CHAR_CR = 0x0d; //carriage return, ascii code is 13

		/// <summary>
		/// Numeric reply that must open every data transfer; the type-4 and type-5 RunCommand
		/// overloads abort the transfer when the first token of the reply differs from it.
		/// </summary>
		public const int _150_START_DATA_TRANSFER = 150;
		public const int _84_FILE_IS_NO_LONGER_AVAILABLE_OR_UNKNOWN = 84;
		public const int _70_ERROR = 70;
		public const int _80_ERROR = 80;
		public const int _82_ERROR = 82;
		public const int _87_ERROR = 87;

		/// <summary>
		/// Static, so it is shared by all engine instances and the last login decides it. A
		/// negative value makes file bodies travel raw, with their length given up front. Zero or
		/// more selects the escaped format that ends with an EA EA marker, for both sending and
		/// receiving.
		/// </summary>
		public static int COMPRESS_LIMIT = -1;

		#endregion --- compressScript commands ---

		public MbsipClientEngine()
		{
		}

		/// <summary>
		/// Gates the extra connection details, per-command logs and hex dumps of binary data; the
		/// plain Tx/Rx line logs are written regardless.
		/// </summary>
		public bool TurnOnAdvancedLogging = false;

		#region --- TCP SSL Connetions ---

		/// <summary>
		/// Returns true only after both the TCP connect and the TLS handshake succeed; any earlier
		/// connection is closed first, so calling it again replaces the session.
		/// </summary>
		public bool ConnectTcpSsl(string hostName, int port)
		{
			bool isSuccess = false;

			try
			{
				if (_sslStream != null)
				{
					_sslStream = null;
				}

				if (_TcpClient != null)
				{
					_TcpClient.Close();
					_TcpClient = null;
				}

				LoggerCS.Logs_Info("About to make TCP connection");
				LoggerCS.Logs_Info("Input parameters: HostName: " + hostName + " ; port: " + port);

				// Blocks until the host name resolves and the socket connects; failures throw and
				// land in the catch below.
				_TcpClient = new TcpClient(hostName, port);

				String LocalIp = _TcpClient.Client.LocalEndPoint.ToString();
				String RemoteIp = _TcpClient.Client.RemoteEndPoint.ToString();

				LoggerCS.Logs_Info("Have TCP connection. LocalIP: " + LocalIp + " ;RemoteIP: " + RemoteIp);

				LoggerCS.Logs_Info("Now making SSL");

				// The stream takes ownership of the socket's network stream with
				// leaveInnerStreamOpen false, and every server certificate is routed through
				// ValidateServerCertificate.
				_sslStream = new SslStream(_TcpClient.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
				// The host name doubles as the TLS target name checked against the certificate; no
				// client certificates are offered, only TLS 1.2 is allowed and revocation is not
				// checked.
				_sslStream.AuthenticateAsClient(hostName, null, SslProtocols.Tls12, false);

				LoggerCS.Logs_Info("Have TCP-SSL connection");

				// Two-second read timeout: a stalled server makes ReadByte throw IOException,
				// which the low-level readers treat as end of data (-1) instead of waiting
				// forever.
				_sslStream.ReadTimeout = 2000;
				isSuccess = true;

				if (TurnOnAdvancedLogging)
				{
					LoggerCS.Logs_Info("SSL IsAuthenticated: " + _sslStream.IsAuthenticated);
					LoggerCS.Logs_Info("TCP IsConnected: " + _TcpClient.Connected);

					LoggerCS.Logs_Info("--------------------");

					DisplaySecurityLevel(_sslStream);
					DisplaySecurityServices(_sslStream);
					DisplayCertificateInformation(_sslStream);
					DisplayStreamProperties(_sslStream);

					LoggerCS.Logs_Info("--------------------");
				}
			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
				isSuccess = false;
			}

			// On any failure both fields are reset so the Connected guards in the Aggregate
			// methods see no session.
			if (!isSuccess)
			{
				if (_sslStream != null)
				{
					_sslStream = null;
				}

				if (_TcpClient != null)
				{
					_TcpClient.Close();
					_TcpClient = null;
				}
			}

			return isSuccess;
		}

		/// <summary>
		/// Starts from the platform's verdict, where no SslPolicyErrors means trusted, and then
		/// lets ForceCertificateIsValid override a negative result. An exception inside yields
		/// false, which rejects the handshake.
		/// </summary>
		private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			bool isTrustedCertificate = false;

			try
			{
				isTrustedCertificate = (sslPolicyErrors == SslPolicyErrors.None);

				if (TurnOnAdvancedLogging)
				{
					LoggerCS.Logs_Info("Server certificate valid: " + isTrustedCertificate);
				}

				if ((ForceCertificateIsValid) && (!isTrustedCertificate))
				{
					isTrustedCertificate = true;
					if (TurnOnAdvancedLogging) LoggerCS.Logs_Info("Forcing invalid certificate to be valid");
				}
			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
			}

			return isTrustedCertificate;
		}

		/// <summary>
		/// Drops the stream reference and closes the socket; it sends no protocol logout, so
		/// AggregateDisConnectMbsip should run first if the server expects one.
		/// </summary>
		public void DisConnectTcpSsl()
		{
			try
			{
				if (_sslStream != null)
				{
					_sslStream = null;
				}

				if (_TcpClient != null)
				{
					_TcpClient.Close();
					// Logged after Close, so this records the socket state once closed.
					LoggerCS.Logs_Info("TCP IsConnected: " + _TcpClient.Connected);
					_TcpClient = null;
				}
			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
			}
		}

		#endregion --- TCP SSL Connetions ---

		#region --- MBS-IP commands, aggregated ---

		/// <summary>
		/// Login sequence, which needs a prior successful ConnectTcpSsl or returns false without
		/// sending anything. The announcement and the setup commands run in a fixed order and their
		/// replies are not checked, except that ELCHECKCOMPRESS sets COMPRESS_LIMIT. Only the user
		/// id, password and date-time replies decide the result; each later step runs only if the
		/// earlier ones returned OK.
		/// </summary>
		public bool AggregateConnectMbsip(string serverId, string userId, string password)
		{
			bool isSuccess = false;

			try
			{
				if ((_sslStream != null) && (_TcpClient != null) && (_TcpClient.Connected))
				{
					MbsipReadServerAnnouncement mbsipReadServerAnnouncement1 = new MbsipReadServerAnnouncement();
					// The server speaks first, so its announcement line must be consumed before
					// any command is written or it would be read as the reply to ELCONNECT.
					RunCommand(mbsipReadServerAnnouncement1); //***Command run here
					if (TurnOnAdvancedLogging) LogCommand(mbsipReadServerAnnouncement1);

					MbsipELCONNECT mbsipELCONNECT1 = new MbsipELCONNECT();
					RunCommand(mbsipELCONNECT1); //***Command run here
					if (TurnOnAdvancedLogging) LogCommand(mbsipELCONNECT1);

					MbsipELCHECKSAMEPORT mbsipELCHECKSAMEPORT1 = new MbsipELCHECKSAMEPORT();
					RunCommand(mbsipELCHECKSAMEPORT1); //***Command run here
					if (TurnOnAdvancedLogging) LogCommand(mbsipELCHECKSAMEPORT1);

					MbsipELCHECKCOMPRESS mbsipELCHECKCOMPRESS1 = new MbsipELCHECKCOMPRESS();
					RunCommand(mbsipELCHECKCOMPRESS1); //***Command run here
					// Must happen before any file transfer, because the type-4 and type-5
					// RunCommand overloads choose raw or escaped body encoding from
					// COMPRESS_LIMIT.
					if (mbsipELCHECKCOMPRESS1.MbsReply == MbsipReplay.OK)
					{
						COMPRESS_LIMIT = mbsipELCHECKCOMPRESS1.LimitForCompression;
					}
					else
					{
						COMPRESS_LIMIT = -1; //User should NOT use compression
					}
					if (TurnOnAdvancedLogging) LogCommand(mbsipELCHECKCOMPRESS1);

					MbsipELPCPAKET mbsipELPCPAKET1 = new MbsipELPCPAKET();
					mbsipELPCPAKET1.ClientAppId = "ELBA";
					RunCommand(mbsipELPCPAKET1); //***Command run here
					if (TurnOnAdvancedLogging) LogCommand(mbsipELPCPAKET1);

					MbsipELPCVERSION mbsipELPCVERSION1 = new MbsipELPCVERSION();
					mbsipELPCVERSION1.ClientAppVersion = "5800";
					RunCommand(mbsipELPCVERSION1); //***Command run here
					if (TurnOnAdvancedLogging) LogCommand(mbsipELPCVERSION1);

					MbsipELADDITIONAL_INFO mbsipELADDITIONAL_INFO1 = new MbsipELADDITIONAL_INFO();
					mbsipELADDITIONAL_INFO1.AdditionalInfo = "MBSV 70";
					RunCommand(mbsipELADDITIONAL_INFO1); //***Command run here
					if (TurnOnAdvancedLogging) LogCommand(mbsipELADDITIONAL_INFO1);

					MbsipELRZKENNUNG mbsipELRZKENNUNG1 = new MbsipELRZKENNUNG();
					mbsipELRZKENNUNG1.DataCenter = serverId;
					RunCommand(mbsipELRZKENNUNG1); //***Command run here
					if (TurnOnAdvancedLogging) LogCommand(mbsipELRZKENNUNG1);

					MbsipELKOMMBER mbsipELKOMMBER1 = new MbsipELKOMMBER();
					mbsipELKOMMBER1.UserId = userId;
					RunCommand(mbsipELKOMMBER1); //***Command run here
					// From here the result is driven by the server's verdict; a non-OK reply for
					// the user id skips the password command entirely.
					isSuccess = (mbsipELKOMMBER1.MbsReply == MbsipReplay.OK);
					if (TurnOnAdvancedLogging) LogCommand(mbsipELKOMMBER1);

					if (isSuccess)
					{
						MbsipELKOMMPW mbsipELKOMMPW1 = new MbsipELKOMMPW();
						mbsipELKOMMPW1.Password = password;
						RunCommand(mbsipELKOMMPW1); //***Command run here
						isSuccess = isSuccess && (mbsipELKOMMPW1.MbsReply == MbsipReplay.OK);
						if (TurnOnAdvancedLogging) LogCommand(mbsipELKOMMPW1);
					}

					if (isSuccess)
					{
						MbsipGETDATETIME mbsipGETDATETIME1 = new MbsipGETDATETIME();
						RunCommand(mbsipGETDATETIME1); //***Command run here
						isSuccess = isSuccess && (mbsipGETDATETIME1.MbsReply == MbsipReplay.OK);
						if (TurnOnAdvancedLogging) LogCommand(mbsipGETDATETIME1);
					}


				}
			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
				isSuccess = false;
			}
			return isSuccess;
		}

		/// <summary>
		/// Builds the password as fixed part, a dash, dynamic part, a hash sign and session id,
		/// then logs in with it. For example "abc", "123" and "S1" give "abc-123#S1"; null or empty
		/// parts become empty, so three nulls give "-#".
		/// </summary>
		public bool AggregateConnectMbsip2(string serverId, string userId, 
		                                   string PasswordFixedPart, string PasswordDynamicPart, string PasswordSessionId)
		{
			bool isSuccess = false;
			try
			{
				if (String.IsNullOrEmpty(PasswordFixedPart)) PasswordFixedPart = "";
				if (String.IsNullOrEmpty(PasswordDynamicPart)) PasswordDynamicPart = "";
				if (String.IsNullOrEmpty(PasswordSessionId)) PasswordSessionId = "";
				String password = PasswordFixedPart + "-" + PasswordDynamicPart + "#" + PasswordSessionId;
				isSuccess = AggregateConnectMbsip(serverId, userId, password);
			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
				isSuccess = false;
			}
			return isSuccess;
		}

		/// <summary>
		/// Sends the logout command and reports whether the server answered OK; it leaves the TCP
		/// and TLS connection open for DisConnectTcpSsl.
		/// </summary>
		public bool AggregateDisConnectMbsip()
		{
			bool isSuccess = false;

			try
			{
				if ((_sslStream != null) && (_TcpClient != null) && (_TcpClient.Connected))
				{
					MbsipELDISCONNECT mbsipELDISCONNECT1 = new MbsipELDISCONNECT();
					RunCommand(mbsipELDISCONNECT1); //***Command run here
					isSuccess = (mbsipELDISCONNECT1.MbsReply == MbsipReplay.OK);
					if (TurnOnAdvancedLogging) LogCommand(mbsipELDISCONNECT1);
				}
			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
				isSuccess = false;
			}
			return isSuccess;
		}

		/// <summary>
		/// Uploads one file in two steps: ELNEWFILE_SAMEPORT carries the body, and ELCHECK_SENDFILE
		/// confirms the size and returns the server's name for the file in FileName. A null
		/// FileBytes is announced as size 0; FileName stays null unless the second step runs.
		/// </summary>
		public bool AggregateSendFile(byte[] FileBytes, out string FileName)
		{
			bool isSuccess = false;
			FileName = null;

			try
			{
				int FileSize = 0;
				if (FileBytes != null)
				{
					FileSize = FileBytes.Length;
				}

				if ((_sslStream != null) && (_TcpClient != null) && (_TcpClient.Connected))
				{
					MbsipELNEWFILE_SAMEPORT mbsipELNEWFILE_SAMEPORT1 = new MbsipELNEWFILE_SAMEPORT();
					mbsipELNEWFILE_SAMEPORT1.FileBytesDeCompressed = FileBytes;
					mbsipELNEWFILE_SAMEPORT1.FileSizeDeCompressed = FileSize.ToString();
					// Runs before RunCommand because the type-4 overload writes
					// FileBytesCompressed, not the uncompressed bytes set above.
					mbsipELNEWFILE_SAMEPORT1.CompressIfAboveLimit();
					RunCommand(mbsipELNEWFILE_SAMEPORT1); //***Command run here
					isSuccess = (mbsipELNEWFILE_SAMEPORT1.MbsReply == MbsipReplay.OK);
					if (TurnOnAdvancedLogging) LogCommand(mbsipELNEWFILE_SAMEPORT1);

					if (isSuccess)
					{
						MbsipELCHECK_SENDFILE mbsipELCHECK_SENDFILE1 = new MbsipELCHECK_SENDFILE();
						// The check step repeats the uncompressed length, not the size of whatever
						// went over the wire.
						mbsipELCHECK_SENDFILE1.FileSize = FileSize.ToString();
						RunCommand(mbsipELCHECK_SENDFILE1); //***Command run here
						isSuccess = isSuccess && (mbsipELCHECK_SENDFILE1.MbsReply == MbsipReplay.OK);
						FileName = mbsipELCHECK_SENDFILE1.AssignedFileName;
						if (TurnOnAdvancedLogging) LogCommand(mbsipELCHECK_SENDFILE1);
					}
				}

			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
				isSuccess = false;
			}
			return isSuccess;
		}

		/// <summary>
		/// Downloads one file by name and confirms the received size with ELCHECK_RECVFILE. On an
		/// Error reply, LastErrorCode takes the second token of the reply line, e.g. "-ERR 84 ..."
		/// gives "84". fileBytes is filled even when the first step failed, from whatever the
		/// command holds after DeCompressFile.
		/// </summary>
		public bool AggregateReceiveFile(string fileName, out byte[] fileBytes, out string LastErrorCode)
		{
			bool isSuccess = false;
			fileBytes = null;
			LastErrorCode = "";

			try
			{
				if ((_sslStream != null) && (_TcpClient != null) && (_TcpClient.Connected))
				{
					MbsipELGETFILE_SAMEPORT mbsipELGETFILE_SAMEPORT1 = new MbsipELGETFILE_SAMEPORT();
					mbsipELGETFILE_SAMEPORT1.FileNameOfFileToGet = fileName;
					RunCommand(mbsipELGETFILE_SAMEPORT1); //***Command run here
					// Size the server announced in its 150 reply; it is echoed back unchanged in
					// the check step.
					string FileSizeStr = mbsipELGETFILE_SAMEPORT1.FileSizeDeCompressed;
					isSuccess = (mbsipELGETFILE_SAMEPORT1.MbsReply == MbsipReplay.OK);
					if ((!isSuccess) && (mbsipELGETFILE_SAMEPORT1.MbsReply == MbsipReplay.Error))
					{
						String[] paramz = mbsipELGETFILE_SAMEPORT1.ResponseParameters;
						// Assumes the error line has at least two tokens; a bare "-ERR" would
						// throw here and the catch reports false.
						LastErrorCode = paramz[1];
					}
					if (TurnOnAdvancedLogging) LogCommand(mbsipELGETFILE_SAMEPORT1);

					mbsipELGETFILE_SAMEPORT1.DeCompressFile();
					fileBytes = mbsipELGETFILE_SAMEPORT1.FileBytesDeCompressed;

					if (isSuccess)
					{
						MbsipELCHECK_RECVFILE mbsipELCHECK_RECVFILE1 = new MbsipELCHECK_RECVFILE();
						mbsipELCHECK_RECVFILE1.FileSize = FileSizeStr;
						RunCommand(mbsipELCHECK_RECVFILE1); //***Command run here
						isSuccess = isSuccess && (mbsipELCHECK_RECVFILE1.MbsReply == MbsipReplay.OK);
						if ((!isSuccess) && (mbsipELGETFILE_SAMEPORT1.MbsReply == MbsipReplay.Error))
						{
							String[] paramz = mbsipELGETFILE_SAMEPORT1.ResponseParameters;
							LastErrorCode = paramz[1];
						}
						if (TurnOnAdvancedLogging) LogCommand(mbsipELCHECK_RECVFILE1);
					}

				}

			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
				isSuccess = false;
			}
			return isSuccess;
		}

		/// <summary>
		/// Fetches the list of certificate file names with MBS_GETUPT_FILENAMES, then downloads
		/// each one in list order. Once a download fails, later names are skipped, but the failed
		/// name is still appended with null bytes. numberOfCertificatesDownloaded therefore counts
		/// entries appended, including that last failed one.
		/// </summary>
		public bool AggregateDownloadCertificates(out List<string> certificatesNames, out List<byte[]> certificatesBytes,
			out int numberOfCertificatesDownloaded)
		{
			bool isSuccess = false;
			certificatesBytes = null;
			numberOfCertificatesDownloaded = 0;
			certificatesNames = null;

			try
			{
				if ((_sslStream != null) && (_TcpClient != null) && (_TcpClient.Connected))
				{
					MbsipMBS_GETUPT_FILENAMES mbsipMBS_GETUPT_FILENAMES = new MbsipMBS_GETUPT_FILENAMES();
					RunCommand(mbsipMBS_GETUPT_FILENAMES);
					if (TurnOnAdvancedLogging) LogCommand(mbsipMBS_GETUPT_FILENAMES);

					isSuccess = (mbsipMBS_GETUPT_FILENAMES.MbsReply == MbsipReplay.OK);
					if (isSuccess)
					{
						List<String> lookAtMeAsMeansOfStoringCertificateFileNamesIntermediaryList = null;

						// Turns the reply tokens into the list of names; its exact parsing lives
						// in MbsipUtil.
						MbsipUtil.ExtractParametersFromReplayIntoList(
							mbsipMBS_GETUPT_FILENAMES.ResponseParameters,
							out lookAtMeAsMeansOfStoringCertificateFileNamesIntermediaryList);

						certificatesBytes = new List<byte[]>();
						certificatesNames = new List<string>();
						foreach (var s in lookAtMeAsMeansOfStoringCertificateFileNamesIntermediaryList)
						{
							if (isSuccess)
							{
								byte[] certificateBytes = null;
								isSuccess = isSuccess && (AggregateDownloadSingleCertificate(s, out certificateBytes));
								certificatesBytes.Add(certificateBytes);
								certificatesNames.Add(s);
							}
						}

						numberOfCertificatesDownloaded = certificatesBytes.Count;
					}


				}

			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
				isSuccess = false;
			}
			return isSuccess;
		}

		/// <summary>
		/// Downloads one certificate file by name, decompresses it, then confirms the announced
		/// size with ELCHECK_RECVFILE. certificateBytes holds the data even if that final check is
		/// not OK.
		/// </summary>
		public bool AggregateDownloadSingleCertificate(string certName, out byte[] certificateBytes)
		{
			bool isSuccess = false;
			certificateBytes = null;

			try
			{
				if ((_sslStream != null) && (_TcpClient != null) && (_TcpClient.Connected))
				{
					MbsipMBS_GETUPT_FILE_SAMEPORT mbsipMBS_GETUPT_FILE_SAMEPORT1 = new MbsipMBS_GETUPT_FILE_SAMEPORT();
					mbsipMBS_GETUPT_FILE_SAMEPORT1.FileNameOfFileToGet = certName;
					RunCommand(mbsipMBS_GETUPT_FILE_SAMEPORT1);
					if (TurnOnAdvancedLogging) LogCommand(mbsipMBS_GETUPT_FILE_SAMEPORT1);

					isSuccess = (mbsipMBS_GETUPT_FILE_SAMEPORT1.MbsReply == MbsipReplay.OK);

					if (isSuccess)
					{
						//decompress file
						mbsipMBS_GETUPT_FILE_SAMEPORT1.DeCompressFile();

						certificateBytes = mbsipMBS_GETUPT_FILE_SAMEPORT1.FileBytesDeCompressed;
						string buff = mbsipMBS_GETUPT_FILE_SAMEPORT1.FileSizeDeCompressed;
						// The size string was copied out first, so dropping the command here loses
						// nothing needed for the check step.
						mbsipMBS_GETUPT_FILE_SAMEPORT1 = null;

						MbsipELCHECK_RECVFILE mbsipELCHECK_RECVFILE = new MbsipELCHECK_RECVFILE();
						mbsipELCHECK_RECVFILE.FileSize = buff;
						RunCommand(mbsipELCHECK_RECVFILE);
						if (TurnOnAdvancedLogging) LogCommand(mbsipELCHECK_RECVFILE);

						isSuccess = (isSuccess) && (mbsipELCHECK_RECVFILE.MbsReply == MbsipReplay.OK);
					}

				}

			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
				isSuccess = false;
			}
			return isSuccess;
		}

		#region --- aggregates for multiple files ---

		/// <summary>
		/// Uploads each non-empty byte array with the restartable command pair and stops at the
		/// first failure. Null or empty entries are skipped without failing. FileNames holds the
		/// server-assigned names of the files that succeeded. sessionId comes from the name in the
		/// 150 reply of the first successful file. A null list throws inside the try and yields
		/// false.
		/// </summary>
		public bool AggregateSendMultipleFiles(List<byte[]> listOfFiles, out List<string> FileNames, out string sessionId)
		{
			bool isSuccess = false;
			FileNames = new List<string>();
			sessionId = null;

			try
			{
				bool sessionIdWasDetected = false;

				bool shouldWeContinue = true;
				foreach (var bytes in listOfFiles)
				{
					// Once shouldWeContinue turns false the loop still walks the rest of the list
					// but sends nothing.
					if ((shouldWeContinue) &&  (bytes != null) && (bytes.Length > 0))
					{
						MbsipELNEWFILE_SAMEPORT_RESTART mbsipELNEWFILE_SAMEPORT_RESTART1 = new MbsipELNEWFILE_SAMEPORT_RESTART();
						mbsipELNEWFILE_SAMEPORT_RESTART1.FileBytesDeCompressed = bytes;
						string SizeString = bytes.Length.ToString();
						mbsipELNEWFILE_SAMEPORT_RESTART1.FileSizeDeCompressed = SizeString;
						mbsipELNEWFILE_SAMEPORT_RESTART1.CompressIfAboveLimit();
						RunCommand(mbsipELNEWFILE_SAMEPORT_RESTART1);
						bool l1subSuccess = (mbsipELNEWFILE_SAMEPORT_RESTART1.MbsReply == MbsipReplay.OK);
						if (TurnOnAdvancedLogging)
							LogCommand(mbsipELNEWFILE_SAMEPORT_RESTART1);

						string fileNameIfGiven = mbsipELNEWFILE_SAMEPORT_RESTART1.FileNameIfGiven; //this is necesary for the very first file since
						//we extract session id from it

						if (l1subSuccess)
						{
							MbsipELCHECK_SENDFILE_RESTART mbsipELCHECK_SENDFILE_RESTART1 = new MbsipELCHECK_SENDFILE_RESTART();
							mbsipELCHECK_SENDFILE_RESTART1.FileSize = SizeString;
							RunCommand(mbsipELCHECK_SENDFILE_RESTART1);
							bool l2subSuccess = (mbsipELCHECK_SENDFILE_RESTART1.MbsReply == MbsipReplay.OK);
							if (TurnOnAdvancedLogging)
								LogCommand(mbsipELCHECK_SENDFILE_RESTART1);
							string assignedFileName = mbsipELCHECK_SENDFILE_RESTART1.AssignedFileName;

							l1subSuccess = l1subSuccess && l2subSuccess;

							if (l1subSuccess)
							{
								FileNames.Add(assignedFileName);
								// Only the first successful file sets the session id; later files
								// keep it, so its value depends on the order of the input list.
								if (!sessionIdWasDetected)
								{
									//extract session id if this is the very 1-st file
									sessionId = MbsipUtil.ExtractSessionIdFromFileName(fileNameIfGiven);
									sessionIdWasDetected = true;
								}
							}
						}

						// A failure of either step ends the batch; the method result is this flag,
						// so the batch counts as a success only if every attempted file passed
						// both steps.
						shouldWeContinue = shouldWeContinue && l1subSuccess;
					}

				}


				isSuccess = shouldWeContinue;
			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
				isSuccess = false;
			}
			return isSuccess;
        }

    /// <summary>
    /// Same flow as the byte-array overload, but it loads each file with
    /// MbsipUtil.LoadFileIntoBytes. A load failure stops the batch and returns false instead of
    /// being skipped, and a loaded file of zero bytes is still sent.
    /// </summary>
    public bool AggregateSendMultipleFiles(List<string> listOfFileNamesToSend, out List<string> FileNames, out string sessionId)
        {
            // overload that takes the names of the files to send instead of their bytes
            bool isSuccess = false;
            FileNames = new List<string>();
            sessionId = null;

            try
            {
                bool sessionIdWasDetected = false;

                bool shouldWeContinue = true;
                foreach (var fileName in listOfFileNamesToSend)
                {
                    if (shouldWeContinue)
                    {
                        byte[] bytes = null;
                        if (MbsipUtil.LoadFileIntoBytes(fileName, out bytes) && (bytes != null))
                        {
                            MbsipELNEWFILE_SAMEPORT_RESTART mbsipELNEWFILE_SAMEPORT_RESTART1 = new MbsipELNEWFILE_SAMEPORT_RESTART();
                            mbsipELNEWFILE_SAMEPORT_RESTART1.FileBytesDeCompressed = bytes;
                            string SizeString = bytes.Length.ToString();
                            mbsipELNEWFILE_SAMEPORT_RESTART1.FileSizeDeCompressed = SizeString;
                            mbsipELNEWFILE_SAMEPORT_RESTART1.CompressIfAboveLimit();
                            RunCommand(mbsipELNEWFILE_SAMEPORT_RESTART1);
                            bool l1subSuccess = (mbsipELNEWFILE_SAMEPORT_RESTART1.MbsReply == MbsipReplay.OK);
                            if (TurnOnAdvancedLogging)
                                LogCommand(mbsipELNEWFILE_SAMEPORT_RESTART1);

                            string fileNameIfGiven = mbsipELNEWFILE_SAMEPORT_RESTART1.FileNameIfGiven; //this is necesary for the very first file since
                            //we extract session id from it

                            if (l1subSuccess)
                            {
                                MbsipELCHECK_SENDFILE_RESTART mbsipELCHECK_SENDFILE_RESTART1 = new MbsipELCHECK_SENDFILE_RESTART();
                                mbsipELCHECK_SENDFILE_RESTART1.FileSize = SizeString;
                                RunCommand(mbsipELCHECK_SENDFILE_RESTART1);
                                bool l2subSuccess = (mbsipELCHECK_SENDFILE_RESTART1.MbsReply == MbsipReplay.OK);
                                if (TurnOnAdvancedLogging)
                                    LogCommand(mbsipELCHECK_SENDFILE_RESTART1);
                                string assignedFileName = mbsipELCHECK_SENDFILE_RESTART1.AssignedFileName;

                                l1subSuccess = l1subSuccess && l2subSuccess;

                                if (l1subSuccess)
                                {
                                    FileNames.Add(assignedFileName);
                                    if (!sessionIdWasDetected)
                                    {
                                        //extract session id if this is the very 1-st file
                                        sessionId = MbsipUtil.ExtractSessionIdFromFileName(fileNameIfGiven);
                                        sessionIdWasDetected = true;
                                    }
                                }
                            }

                            shouldWeContinue = shouldWeContinue && l1subSuccess;
                        }
                        else
                        {
                            // Any file that cannot be loaded aborts the rest of the batch, unlike
                            // empty arrays in the other overload, which are passed over.
                            shouldWeContinue = false;
                        }
                    }

                }


                isSuccess = shouldWeContinue;
            }
            catch (Exception ex)
            {
                LoggerCS.Logs_Exception(ex.ToString());
                isSuccess = false;
            }
            return isSuccess;
        }

		/// <summary>
		/// Downloads the numbered files sessionId + "R" + index for every index from LowerRange to
		/// UpperRange inclusive, stopping at the first failure. Files received before that stay in
		/// the output lists, so a range running past the last file returns false with partial
		/// results. If LowerRange exceeds UpperRange nothing is fetched and the result is that of
		/// session detection.
		/// </summary>
		public bool AggregateReceiveMultipleFiles(bool AutomaticSessionIdDetection, string ManualyAssignedSessionId,
			int LowerRange, int UpperRange,
			out List<string> ListOfReceivedFileNames, out List<byte[]> ListOfReceivedFileBytes, 
			out int NumberOfFilesDownloaded, out string LastErrorCode)
		{
			bool isSuccess = false;
			bool subLevelIsSuccess = true;
			ListOfReceivedFileNames = new List<string>();
			ListOfReceivedFileBytes = new List<byte[]>();
			NumberOfFilesDownloaded = 0;
			LastErrorCode = "";

			try
			{
				String sessionId = null;
				if (AutomaticSessionIdDetection)
				{
					// Automatic detection uploads an empty file to learn the session id, so it
					// sends an extra file to the server before any download.
					subLevelIsSuccess = DetectSessionId(out sessionId);
				}
				else
				{
					sessionId = ManualyAssignedSessionId;
				}

				if (subLevelIsSuccess)
				{
					for (int fileIndex = LowerRange; ((fileIndex <= UpperRange) && (subLevelIsSuccess)); fileIndex++)
					{
						// The index is zero-padded to at least five digits, e.g. session "S1" and
						// index 7 give "S1R00007"; indexes above 99999 simply grow longer.
						string counterSuffix = String.Format("{0:00000}", fileIndex);
						string fileNameTmp = sessionId + "R" + counterSuffix;

						byte[] fileBytesTmp = null;
						String lastErrorCodeTmp = null;
						bool result = AggregateReceiveFile(fileNameTmp, out fileBytesTmp, out lastErrorCodeTmp);
						subLevelIsSuccess = subLevelIsSuccess && result;

						if (result)
						{
							NumberOfFilesDownloaded++;
							ListOfReceivedFileNames.Add(fileNameTmp);
							ListOfReceivedFileBytes.Add(fileBytesTmp);
						}
						else
						{
							// Only the failing download sets LastErrorCode; since the loop stops
							// there, it is always the code of the last attempt.
							LastErrorCode = lastErrorCodeTmp;
						}
					}

				}

				isSuccess = subLevelIsSuccess;
			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
				isSuccess = false;
			}
			return isSuccess;
		}

		/// <summary>
		/// Uploads a zero-byte file with the restartable command pair and takes the session id from
		/// the name the check step assigns. Unlike the upload batches, it uses AssignedFileName
		/// rather than the 150 reply's name. It has no connection guard, so without a session the
		/// null stream throws and the method returns false.
		/// </summary>
		public bool DetectSessionId(out String sessionId)
		{
			bool isSuccess = false;
			sessionId = null;

			try
			{
				// to get your session id, send an empty file
				MbsipELNEWFILE_SAMEPORT_RESTART mbsipELNEWFILE_SAMEPORT_RESTART1 = new MbsipELNEWFILE_SAMEPORT_RESTART();
				mbsipELNEWFILE_SAMEPORT_RESTART1.FileBytesDeCompressed = new byte[0];
				string SizeString = "0";
				mbsipELNEWFILE_SAMEPORT_RESTART1.FileSizeDeCompressed = SizeString;
				// Called for consistency with the other uploads so the command's outgoing bytes
				// are prepared before the type-4 RunCommand writes them.
				mbsipELNEWFILE_SAMEPORT_RESTART1.CompressIfAboveLimit();
				RunCommand(mbsipELNEWFILE_SAMEPORT_RESTART1);
				bool l1subSuccess = (mbsipELNEWFILE_SAMEPORT_RESTART1.MbsReply == MbsipReplay.OK);
				if (TurnOnAdvancedLogging)
					LogCommand(mbsipELNEWFILE_SAMEPORT_RESTART1);

				string fileNameIfGiven = mbsipELNEWFILE_SAMEPORT_RESTART1.FileNameIfGiven;

				if (l1subSuccess)
				{
					MbsipELCHECK_SENDFILE_RESTART mbsipELCHECK_SENDFILE_RESTART1 = new MbsipELCHECK_SENDFILE_RESTART();
					mbsipELCHECK_SENDFILE_RESTART1.FileSize = SizeString;
					RunCommand(mbsipELCHECK_SENDFILE_RESTART1);
					bool l2subSuccess = (mbsipELCHECK_SENDFILE_RESTART1.MbsReply == MbsipReplay.OK);
					if (TurnOnAdvancedLogging)
						LogCommand(mbsipELCHECK_SENDFILE_RESTART1);
					string assignedFileName = mbsipELCHECK_SENDFILE_RESTART1.AssignedFileName;

					l1subSuccess = l1subSuccess && l2subSuccess;

					if (l1subSuccess)
					{
						sessionId = MbsipUtil.ExtractSessionIdFromFileName(assignedFileName);
						isSuccess = true;
					}
				}

			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
				isSuccess = false;
			}
			return isSuccess;
		}

		#endregion --- aggregates for multiple files ---

		#endregion --- MBS-IP commands, aggregated ---

		#region --- nut bolts ---

		/// <summary>
		/// Logs the negotiated cipher, hash, key exchange and protocol; only called from
		/// ConnectTcpSsl when advanced logging is on.
		/// </summary>
		private void DisplaySecurityLevel(SslStream stream)
		{
			LoggerCS.Logs_Info(String.Format("Cipher: {0} strength {1}", stream.CipherAlgorithm, stream.CipherStrength));
			LoggerCS.Logs_Info(String.Format("Hash: {0} strength {1}", stream.HashAlgorithm, stream.HashStrength));
			LoggerCS.Logs_Info(String.Format("Key exchange: {0} strength {1}", stream.KeyExchangeAlgorithm, stream.KeyExchangeStrength));
			LoggerCS.Logs_Info(String.Format("Protocol: {0}", stream.SslProtocol));
		}

		private void DisplaySecurityServices(SslStream stream)
		{
			LoggerCS.Logs_Info(String.Format("Is authenticated: {0} as server? {1}", stream.IsAuthenticated, stream.IsServer));
			LoggerCS.Logs_Info(String.Format("IsSigned: {0}", stream.IsSigned));
			LoggerCS.Logs_Info(String.Format("Is Encrypted: {0}", stream.IsEncrypted));
		}

		private void DisplayStreamProperties(SslStream stream)
		{
			LoggerCS.Logs_Info(String.Format("Can read: {0}, write {1}", stream.CanRead, stream.CanWrite));
			LoggerCS.Logs_Info(String.Format("Can timeout: {0}", stream.CanTimeout));
		}

		/// <summary>
		/// Logs revocation checking and both certificates' subjects and validity dates, with a
		/// "null" line when a side presented no certificate, which is usual for the local side
		/// since no client certificate is offered.
		/// </summary>
		private void DisplayCertificateInformation(SslStream stream)
		{
			LoggerCS.Logs_Info(String.Format("Certificate revocation list checked: {0}", stream.CheckCertRevocationStatus));

			X509Certificate localCertificate = stream.LocalCertificate;
			if (stream.LocalCertificate != null)
			{
				LoggerCS.Logs_Info(String.Format("Local cert was issued to {0} and is valid from {1} until {2}.",
												 localCertificate.Subject,    localCertificate.GetEffectiveDateString(),
												 localCertificate.GetExpirationDateString()));
			}
			else
			{
				LoggerCS.Logs_Info(String.Format("Local certificate is null."));
			}
			// Display the properties of the server's certificate.
			X509Certificate remoteCertificate = stream.RemoteCertificate;
			if (remoteCertificate != null)
			{
				LoggerCS.Logs_Info(String.Format("Remote cert was issued to {0} and is valid from {1} until {2}.",
												 remoteCertificate.Subject,    remoteCertificate.GetEffectiveDateString(),
												 remoteCertificate.GetExpirationDateString()));

				LoggerCS.Logs_Info("remoteCertificate.Issuer: " + remoteCertificate.Issuer +
				                   "; remoteCertificate.Subject: " + remoteCertificate.Subject);

			}
			else
			{
				LoggerCS.Logs_Info(String.Format("Remote certificate is null."));
			}
		}

		/// <summary>
		/// Renders the first length_ bytes as dash-separated hex pairs, e.g. 41 42 becomes "41-42";
		/// length_ must not exceed the array length.
		/// </summary>
		private String ConvertBytesToHexString(byte[] inputBuffer, int length_)
		{ //for human readability
			return BitConverter.ToString(inputBuffer, 0, length_);
		}

		#endregion --- nut bolts ---

		#region --- log commands ---

		/// <summary>
		/// The LogCommand overloads write a block per command type and swallow their own
		/// exceptions, so logging never breaks a protocol run; this one has no reply to show, only
		/// the announcement text.
		/// </summary>
		public static void LogCommand(MbsipCommandType1 command)
		{
			try
			{
				LoggerCS.Logs_Info("---Command Log------------");

				String CommandClass = "Command class: " + command.GetType().FullName;
				String CommandInfo = "Command.Info: " + command.Info;

				LoggerCS.Logs_Info(CommandClass);
				LoggerCS.Logs_Info(CommandInfo);

				LoggerCS.Logs_Info("--------------------------");
			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
			}
		}

		public static void LogCommand(MbsipCommandType2 command)
		{
			try
			{
				LoggerCS.Logs_Info("---Command Log------------");

				String CommandClass = "Command class: " + command.GetType().FullName;
				String CommandString = "Command.CommandString: " + command.CommandString;

				LoggerCS.Logs_Info(CommandClass);
				LoggerCS.Logs_Info(CommandString);

				LoggerCS.Logs_Info("Command.MbsReply: " + command.MbsReply);

				if (command.ResponseParameters != null)
				{
					StringBuilder sb1 = new StringBuilder();
					for (int a = 0; a < command.ResponseParameters.Length; a++)
					{
						sb1.Append(command.ResponseParameters[a] + "; ");
					}
					LoggerCS.Logs_Info("Command.ResponseParameters: " + sb1.ToString());
				}

				LoggerCS.Logs_Info("--------------------------");
			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
			}
		}

		public static void LogCommand(MbsipCommandType3 command)
		{
			try
			{
				LoggerCS.Logs_Info("---Command Log------------");

				String CommandClass = "Command class: " + command.GetType().FullName;
				String CommandString = "Command.CommandString: " + command.CommandString;
				// Password commands are logged as "****" so the secret never reaches the log.
				String InputParameter = "Command.InputParameter: " + ((command is MbsipELKOMMPW) ? "****" : command.InputParameter);

				LoggerCS.Logs_Info(CommandClass);
				LoggerCS.Logs_Info(CommandString);
				LoggerCS.Logs_Info(InputParameter);

				LoggerCS.Logs_Info("Command.MbsReply: " + command.MbsReply);

				if (command.ResponseParameters != null)
				{
					StringBuilder sb1 = new StringBuilder();
					for (int a = 0; a < command.ResponseParameters.Length; a++)
					{
						sb1.Append(command.ResponseParameters[a] + "; ");
					}

					LoggerCS.Logs_Info("Command.ResponseParameters: " + sb1.ToString());
				}

				LoggerCS.Logs_Info("--------------------------");
			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
			}
		}

		public static void LogCommand(MbsipCommandType4 command)
		{
			try
			{
				LoggerCS.Logs_Info("---Command Log------------");

				String CommandClass = "Command class: " + command.GetType().FullName;
				String CommandString = "Command.CommandString: " + command.CommandString;

				LoggerCS.Logs_Info(CommandClass);
				LoggerCS.Logs_Info(CommandString);

				LoggerCS.Logs_Info("Command.MbsReply: " + command.MbsReply);

				// The label says original file, but the value logged is the FileSizeDeCompressed
				// string sent in the command line.
				LoggerCS.Logs_Info("Command.FileSizeOfOriginalFile: " + command.FileSizeDeCompressed);
				LoggerCS.Logs_Info("Command.FileNameIfGiven: " + command.FileNameIfGiven);

				if (command.ResponseParameters != null)
				{
					StringBuilder sb1 = new StringBuilder();
					for (int a = 0; a < command.ResponseParameters.Length; a++)
					{
						sb1.Append(command.ResponseParameters[a] + "; ");
					}
					LoggerCS.Logs_Info("Command.ResponseParameters: " + sb1.ToString());
				}

				LoggerCS.Logs_Info("--------------------------");

			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
			}
		}

		public static void LogCommand(MbsipCommandType5 command)
		{
			try
			{
				LoggerCS.Logs_Info("---Command Log------------");

				String CommandClass = "Command class: " + command.GetType().FullName;
				String CommandString = "Command.CommandString: " + command.CommandString;
				String InputParameter = "Command.InputParameter: " + command.InputParameter;

				LoggerCS.Logs_Info(CommandClass);
				LoggerCS.Logs_Info(CommandString);
				LoggerCS.Logs_Info(InputParameter);

				String MbsReplay = "Command.MbsReply: " + command.MbsReply;
				String FileSizeDeCompressed = "Command.FileSizeDeCompressed: " + command.FileSizeDeCompressed;
				String FileSizeCompressed = "Command.FileSizeCompressed: " + command.FileSizeCompressed;

				LoggerCS.Logs_Info(MbsReplay);
				LoggerCS.Logs_Info(FileSizeDeCompressed);
				LoggerCS.Logs_Info(FileSizeCompressed);

				if (command.ResponseParameters != null)
				{
					StringBuilder sb1 = new StringBuilder();
					for (int a = 0; a < command.ResponseParameters.Length; a++)
					{
						sb1.Append(command.ResponseParameters[a] + "; ");
					}

					LoggerCS.Logs_Info("Command.ResponseParameters: " + sb1.ToString());
				}

				LoggerCS.Logs_Info("--------------------------");
			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
			}
		}

		#endregion --- log commands ---

		#region --- low levele IO ---

		#region --- Types of Incoming Data ---

		/// <summary>
		/// Reads one reply line byte by byte into _Rx_buffer until LF, a read failure or a full
		/// buffer. When the line ended on a byte rather than on -1, the last two bytes are dropped
		/// as the CR LF. For "+OK hi\r\n" (8 bytes), index ends at 8 and bufferSize is 7 - 2 + 1 =
		/// 6, giving "+OK hi". Line stays null if anything throws.
		/// </summary>
		private void ReadInLineOfTextWithoutCrLf(out string Line)
		{
			Line = null;

			try
			{
				bool shouldwecontinue = true;
				int index = 0;
				int rxByte = 0;
				while (shouldwecontinue)
				{
					try
					{
						rxByte = _sslStream.ReadByte();
					}
					catch (IOException)
					{
						rxByte = -1;
						LoggerCS.Logs_Info("Timeout during read operation");
					}

					if (rxByte != -1)
					{
						_Rx_buffer[index] = (byte)rxByte;
					}

					// Incremented even for a -1 read, so index counts attempts rather than bytes
					// stored.
					index = index + 1;

					if ((rxByte != -1) && (rxByte != CHAR_LF) && (index < RX_BUFFER_SIZE))
					{
						shouldwecontinue = true;
					}
					else
					{
						shouldwecontinue = false;
					}
				}

				int lastIndex = index - 1;
				int realSize = lastIndex + 1;
				int bufferSize = 0;

				if (rxByte == -1)
				{
					bufferSize = lastIndex + 1;
				}
				else
				{
					// The trim assumes the line ended with CR LF; a bare LF ending would also lose
					// the character before it.
					bufferSize = lastIndex - 2 + 1;
				}

				// A fresh decoder per line, so a multi-byte UTF-8 sequence is never carried over
				// between lines.
				Decoder d = System.Text.Encoding.UTF8.GetDecoder();

				//Type cast in array form
				char[] charbuf = new char[bufferSize];
				d.GetChars(_Rx_buffer, 0, bufferSize, charbuf, 0);

				//Type cast to string
				StringBuilder sb = new StringBuilder();
				sb.Append(charbuf);
				Line = sb.ToString();

				LoggerCS.Logs_Rx(ConvertBytesToHexString(_Rx_buffer, realSize));
				LoggerCS.Logs_Rx(Line);
			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
			}
		}

		/// <summary>
		/// Same as ReadInLineOfTextWithoutCrLf, except the line ends only on an LF directly after a
		/// CR. A lone LF stays in the text, so "A\nB\r\n" becomes "A\nB". Used for the server
		/// announcement.
		/// </summary>
		private void ReadInLineOfTextWithoutCrLfButTolerateSingleLf(out string Line)
		{
			Line = null;

			try
			{
				bool shouldwecontinue = true;
				int index = 0;
				int rxByte = 0;
				while (shouldwecontinue)
				{
					try
					{
						rxByte = _sslStream.ReadByte();
					}
					catch (IOException)
					{
						rxByte = -1;
						LoggerCS.Logs_Info("Timeout during read operation");
					}

					if (rxByte != -1)
					{
						_Rx_buffer[index] = (byte)rxByte;
					}

					//a single LF is tolerated, only CR LF ends the line
					if ((rxByte != -1) && ((rxByte != CHAR_LF) || (_Rx_buffer[index - 1] != CHAR_CR)))
					{
						// Stops at RX_BUFFER_SIZE so the next write cannot run past the end of
						// _Rx_buffer.
						shouldwecontinue = (index < RX_BUFFER_SIZE);
					}
					else
					{
						shouldwecontinue = false;
					}

					// Unlike the other reader, index advances after the end test, because the test
					// looks back at index - 1 for the CR.
					index = index + 1;
				}

				int lastIndex = index - 1;
				int realSize = lastIndex + 1;
				int bufferSize = 0;

				if (rxByte == -1)
				{
					bufferSize = lastIndex + 1;
				}
				else
				{
					bufferSize = lastIndex - 2 + 1;
				}

				Decoder d = System.Text.Encoding.UTF8.GetDecoder();

				//Type cast in array form
				char[] charbuf = new char[bufferSize];
				d.GetChars(_Rx_buffer, 0, bufferSize, charbuf, 0);

				//Type cast to string
				StringBuilder sb = new StringBuilder();
				sb.Append(charbuf);
				Line = sb.ToString();

				LoggerCS.Logs_Rx(ConvertBytesToHexString(_Rx_buffer, realSize));
				LoggerCS.Logs_Rx(Line.Replace("\r\n", "")); //without special characters
			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
			}
		}

		/// <summary>
		/// Reads up to MaxSize bytes, stopping early only when a read returns -1 or times out. It
		/// serves the raw transfer mode, where the byte count is known from the 150 reply. The loop
		/// tests after each read, so at least one byte is always requested.
		/// </summary>
		private void ReadInBinaryDataMaxSize(int MaxSize, out int ReadInSIze, out byte[] Data)
		{
			ReadInSIze = -1;
			Data = null;
			int checkSize = MaxSize;
			MemoryStream buff = new MemoryStream();
			try
			{
				bool shouldwecontinue = true;
				int index = 0;
				int rxByte = 0;
				while (shouldwecontinue)
				{
					try
					{
						rxByte = _sslStream.ReadByte();
					}
					catch (IOException)
					{
						rxByte = -1;
						LoggerCS.Logs_Info("Timeout during read operation (78)");
					}

					if (rxByte != -1)
					{
						buff.WriteByte((byte)rxByte);
					}

					index = index + 1;

					// With a positive MaxSize the loop makes at most MaxSize reads, so it never
					// consumes the reply line that follows the data.
					if ((rxByte != -1) && (index < checkSize))
					{
						shouldwecontinue = true;
					}
					else
					{
						shouldwecontinue = false;
					}
				}

				int lastIndex = index - 1;
				int realSize = lastIndex + 1;

				// SetLength uses the attempt count, which matches the bytes written when no read
				// returned -1.
				buff.SetLength(realSize);
				byte[] data = buff.ToArray();
				buff.Close();
				buff = null;

				LoggerCS.Logs_Rx("~~~ Reading binary data, bytes " + realSize + " ~~~");
				if (TurnOnAdvancedLogging)
				{
					LoggerCS.Logs_Rx(ConvertBytesToHexString(data, realSize));
				}

				Data = data;

			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
			}

		}

		/// <summary>
		/// Decodes the escaped body used when COMPRESS_LIMIT is 0 or more, looking at two bytes at
		/// a time (A, then B). A 5C EA pair yields one EA, an EA EA pair ends the body, and any
		/// other A is copied. For example 41 5C EA 42 EA EA decodes to 41 EA 42. A read failure
		/// ends decoding with the bytes gathered so far.
		/// </summary>
		private void ReadInBinaryDataFromInputStreamAndDecodeFromTransportFormat(out byte[] Data)
		{
			Data = null;
			MemoryStream fileBuff = new MemoryStream();

			try
			{
				bool shouldwecontinue = true;
				int rxByteA = 0;
				int rxByteB = 0;

				try
				{
					rxByteA = _sslStream.ReadByte();
				}
				catch (IOException)
				{
					rxByteA = -1;
					LoggerCS.Logs_Info("Timeout during read operation (11)");
				}

				// An empty or timed-out stream leaves the loop unrun and returns an empty array,
				// not null.
				if (rxByteA == -1)
				{
					shouldwecontinue = false;
				}
				else
				{
					shouldwecontinue = true;
				}

				while (shouldwecontinue)
				{
					try
					{
						rxByteB = _sslStream.ReadByte();
					}
					catch (IOException)
					{
						rxByteB = -1;
						LoggerCS.Logs_Info("Timeout during read operation (12)");
					}

					if (rxByteB == -1)
					{
						// On end of stream the pending byte A is kept, since it was never written.
						fileBuff.WriteByte((byte)rxByteA);
						shouldwecontinue = false;
					}
					else if ((rxByteA == 92) && (rxByteB == 234))
					{
						//hex 5c ea is an escaped ea, the 5c is dropped
						fileBuff.WriteByte((byte)234);
						try
						{
							rxByteB = _sslStream.ReadByte();
						}
						catch (IOException)
						{
							rxByteB = -1;
							LoggerCS.Logs_Info("Timeout during read operation (12)");
						}
						// After an escape both bytes are used up, so the freshly read byte becomes
						// the next A through the assignment below.
						shouldwecontinue = (rxByteB != -1);
					}
					else if ((rxByteA == 234) && (rxByteB == 234))
					{
						//end is found, hex ea ea marks the end of the data
						shouldwecontinue = false;
					}
					else
					{
						fileBuff.WriteByte((byte)rxByteA);
						shouldwecontinue = true;
					}

					// Slides the window by one byte, so every byte is examined once as A.
					rxByteA = rxByteB;
				}

				byte[] fileBuff2 = fileBuff.ToArray();
				fileBuff.Close();
				fileBuff = null;

				if (TurnOnAdvancedLogging)
				{
					LoggerCS.Logs_Rx(ConvertBytesToHexString(fileBuff2, fileBuff2.Length));
				}

				Data = fileBuff2;

			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
			}
		}

		#endregion --- Types of Incoming Data ---

		#region --- Types of Outgoing Data ---

		/// <summary>
		/// Writes data in the escaped transport format, the inverse of
		/// ReadInBinaryDataFromInputStreamAndDecodeFromTransportFormat. Each EA becomes 5C EA and
		/// an EA EA trailer is added. Data 5C EA goes out as 5C 5C EA EA EA and decodes back to 5C
		/// EA. A null array writes nothing, not even the trailer, yet still returns true.
		/// </summary>
		private bool WriteBinaryDataToStreamInTransportEncodedFormat(byte[] data)
		{
			bool isSuccess = false;

			try
			{
				if (TurnOnAdvancedLogging)
				{
					int length = 0;
					if (data != null)
					{
						length = data.Length;
					}

					string hexedv = "";
					if (length > 0)
					{
						hexedv = ConvertBytesToHexString(data, data.Length);
					}

					LoggerCS.Logs_Tx("Sending binary data, bytes number: " + length);
					LoggerCS.Logs_Tx(hexedv);
				}

				if (data != null)
				{
					int txbyte = 0;
					for (int i = 0; i < data.Length; i++)
					{
						txbyte = data[i];
						// hex ea is sent escaped as hex 5c ea,
						// hex ea ea is added at the end to mark the end of the data
						if (txbyte == 234)
						{
							_sslStream.WriteByte((byte)92);
							_sslStream.WriteByte((byte)234);
						}
						else
						{
							_sslStream.WriteByte((byte)txbyte);
						}
					}
					_sslStream.WriteByte((byte)234);
					_sslStream.WriteByte((byte)234);

					// Flush pushes the buffered bytes through TLS so the server sees the whole
					// body before this side waits for its reply.
					_sslStream.Flush();

				}

				isSuccess = true;
			}
			catch (Exception ex)
			{
				isSuccess = false;
				LoggerCS.Logs_Exception(ex.ToString());
			}

			return isSuccess;
		}

		/// <summary>
		/// Raw body write with no framing, used when COMPRESS_LIMIT is negative; the receiver
		/// relies on the size sent earlier in the command line to know where the body ends. A null
		/// array writes nothing and still returns true.
		/// </summary>
		private bool WriteBinaryDataToStream(byte[] data)
		{
			bool isSuccess = false;

			try
			{
				int length = 0;
				if (data != null)
				{
					length = data.Length;
				}

				string hexedv = "";
				if (length > 0)
				{
					hexedv = ConvertBytesToHexString(data, data.Length);
				}

				LoggerCS.Logs_Tx("~~~ Sending binary data, bytes number: " + length + " ~~~");
				if (TurnOnAdvancedLogging)
				{
					LoggerCS.Logs_Tx(hexedv);
				}

				if (data != null)
				{
					_sslStream.Write(data);
					_sslStream.Flush();
				}

				isSuccess = true;
			}
			catch (Exception ex)
			{
				isSuccess = false;
				LoggerCS.Logs_Exception(ex.ToString());
			}

			return isSuccess;
		}

		#endregion --- Types of Outgoing Data ---
		#endregion --- low levele IO ---

		#region --- types of command outputs we might expect ---

		//commandtype 1, just read the input, no command is sent
		public void RunCommand(MbsipCommandType1 command)
		{
			// Sends nothing; it only consumes the next line, with single LFs kept, and stores it
			// in Info. This is how the server announcement is read right after connecting.
			try
			{
				StringBuilder sb = new StringBuilder();
				string Line;

				ReadInLineOfTextWithoutCrLfButTolerateSingleLf(out Line);
				sb.Append(Line);

				command.Info = sb.ToString();

			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
			}

		}

		//commandtype 2, command plus no parameter
		public void RunCommand(MbsipCommandType2 command)
		{
			// Writes the bare command name ended by CR LF in UTF-8, then stores the final reply
			// kind and its tokens. On an exception the command keeps its previous MbsReply, so
			// callers comparing it with OK see a failure.
			try
			{
				string commString = command.CommandString + "\x0d\x0a";
				byte[] data = System.Text.Encoding.UTF8.GetBytes(commString);
				LoggerCS.Logs_Tx(ConvertBytesToHexString(data, data.Length));
				LoggerCS.Logs_Tx(commString.Replace("\r\n", ""));
				_sslStream.Write(data);
				_sslStream.Flush();

				MbsipReplay MbsReplay = MbsipReplay.Null;
				string[] ResponseParameters = null;
				ReadInMbsipReplay(out MbsReplay, out ResponseParameters);
				command.MbsReply = MbsReplay;
				command.ResponseParameters = ResponseParameters;

			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
			}
		}

		//commandtype 3, command plus one parameter
		public void RunCommand(MbsipCommandType3 command)
		{
			// Writes the command name, a space and the single parameter, then stores the reply.
			// The hex and text Tx logs are skipped for the password command, whose line is logged
			// with "****".
			try
			{
				string commString = command.CommandString + " " + command.InputParameter + "\x0d\x0a";
				byte[] data = System.Text.Encoding.UTF8.GetBytes(commString);
				if (!(command is MbsipELKOMMPW))
				{
					LoggerCS.Logs_Tx(ConvertBytesToHexString(data, data.Length));
					LoggerCS.Logs_Tx(commString.Replace("\r\n", ""));
				}
				else
				{
					LoggerCS.Logs_Tx(command.CommandString + " ****");
				}
				_sslStream.Write(data);
				_sslStream.Flush();

				MbsipReplay MbsReplay = MbsipReplay.Null;
				string[] ResponseParameters = null;
				ReadInMbsipReplay(out MbsReplay, out ResponseParameters);
				command.MbsReply = MbsReplay;
				command.ResponseParameters = ResponseParameters;
			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
			}
		}

		//commandtype 4, send number of bytes to be sent, send file, get answer
		public void RunCommand(MbsipCommandType4 command)
		{
			// Upload flow: send the command with the uncompressed size, expect a numeric reply
			// whose first token is 150 and whose second token names the file, write the body, then
			// read the final reply. If the 150 step fails the body is not sent and MbsReply is
			// left as Null. FileNameIfGiven is stored from the first reply either way.
			bool l1SubSuccess = true;
			try
			{
				l1SubSuccess = true;
				if (l1SubSuccess)
				{
					string sizeStr = command.FileSizeDeCompressed;
					// A null size is sent as "0" so the command line always carries a size token.
					if (sizeStr == null)
					{
						sizeStr = "0";
					}

					string commString = command.CommandString + " " + sizeStr + "\x0d\x0a";
					byte[] data = System.Text.Encoding.UTF8.GetBytes(commString);
					LoggerCS.Logs_Tx(ConvertBytesToHexString(data, data.Length));
					LoggerCS.Logs_Tx(commString.Replace("\r\n", ""));
					_sslStream.Write(data);
					_sslStream.Flush();
				}

				MbsipReplay MbsReplay = MbsipReplay.Null;
				string[] ResponseParameters = null;
				if (l1SubSuccess)
				{
					ReadInMbsipReplay(out MbsReplay, out ResponseParameters);
					if (MbsReplay == MbsipReplay.Number)
					{
						if (GetZeroParameterAsInt(ResponseParameters) != _150_START_DATA_TRANSFER)
						{
							l1SubSuccess = false;
						}
					}
					else
					{
						l1SubSuccess = false;
					}

					command.FileNameIfGiven = GetFirstParameterAsString(ResponseParameters);
				}

				if (l1SubSuccess)
				{
					// The body format must match what the server agreed at login: escaped with the
					// EA EA trailer when compression is in use, otherwise raw bytes whose count
					// was announced above.
					if (COMPRESS_LIMIT >= 0)
					{
						l1SubSuccess = WriteBinaryDataToStreamInTransportEncodedFormat(command.FileBytesCompressed);
					}
					else
					{
						l1SubSuccess = WriteBinaryDataToStream(command.FileBytesCompressed);
					}
				}

				MbsipReplay MbsReplay2 = MbsipReplay.Null;
				string[] ResponseParameters2 = null;
				if (l1SubSuccess)
				{
					ReadInMbsipReplay(out MbsReplay2, out ResponseParameters2);
				}
				// Written even when earlier steps failed, so a failed upload always ends with
				// MbsReply Null and no parameters.
				command.MbsReply = MbsReplay2;
				command.ResponseParameters = ResponseParameters2;
				l1SubSuccess = true;

			}
			catch (Exception ex)
			{
				l1SubSuccess = false;
				LoggerCS.Logs_Exception(ex.ToString());
			}
		}

		//commandtype 5, send file name, recive number of bytes + binary data, recive response
		public void RunCommand(MbsipCommandType5 command)
		{
			// Download flow: send the command with the file name and expect "150 <size> ..." with
			// the size as the second token. A positive size triggers reading the body, escaped or
			// exactly that many raw bytes depending on COMPRESS_LIMIT. The final reply then
			// replaces the first one in MbsReply. If the first reply is not 150, MbsReply keeps
			// that reply, which is where AggregateReceiveFile finds the error code.
			bool l1SubSuccess = true;
			bool keepReading = true;
			try
			{
				l1SubSuccess = true;

				if (l1SubSuccess)
				{
					string commString = command.CommandString + " " + command.InputParameter + "\x0d\x0a";
					byte[] data = System.Text.Encoding.UTF8.GetBytes(commString);
					LoggerCS.Logs_Tx(ConvertBytesToHexString(data, data.Length));
					LoggerCS.Logs_Tx(commString.Replace("\r\n", ""));
					_sslStream.Write(data);
					_sslStream.Flush();
				}

				MbsipReplay MbsReplay = MbsipReplay.Null;
				string[] ResponseParameters = null;
				int fileSizeInt = -1;
				if (l1SubSuccess)
				{
					ReadInMbsipReplay(out MbsReplay, out ResponseParameters);
					if (MbsReplay == MbsipReplay.Number)
					{
						if (GetZeroParameterAsInt(ResponseParameters) != _150_START_DATA_TRANSFER)
						{
							l1SubSuccess = false;
						}
					}
					else
					{
						l1SubSuccess = false;
					}

					// Parsed even when the 150 check failed; a missing second token gives -1 and
					// an unparsable one gives 0, and either way no body is read.
					fileSizeInt = GetFirstParameterAsInt(ResponseParameters);
					// Stores the announced size as text; AggregateReceiveFile later sends this
					// string back with the check command.
					command.FileSizeDeCompressed = fileSizeInt.ToString();

					if (fileSizeInt > 0)
					{
						keepReading = true;
					}
					else
					{
						keepReading = false;
					}

					command.MbsReply = MbsReplay;
					command.ResponseParameters = ResponseParameters;
				}

				byte[] FileBytes = null;
				int bytesRead = 0;
				if (l1SubSuccess && keepReading)
				{
					if (COMPRESS_LIMIT >= 0)
					{
						ReadInBinaryDataFromInputStreamAndDecodeFromTransportFormat(out FileBytes);
					}
					else
					{
						// In raw mode the announced size is the exact read length, so a wrong size
						// would leave bytes for the reply parser or swallow part of the reply.
						ReadInBinaryDataMaxSize(fileSizeInt, out bytesRead, out FileBytes);
					}


					if (FileBytes != null)
					{
						//we deffer on parameter place, in other command types FileSizeOfOriginalFile is a parameter in command string
						//in this type it is one of replayParameters
						command.FileSizeCompressed = FileBytes.Length.ToString();
					}
				}

				MbsipReplay MbsReplay2 = MbsipReplay.Null;
				string[] ResponseParameters2 = null;
				if (l1SubSuccess)
				{
					if (TurnOnAdvancedLogging) LoggerCS.Logs_Info("---about to read response-------------");

					ReadInMbsipReplay(out MbsReplay2, out ResponseParameters2);

					if (TurnOnAdvancedLogging) LoggerCS.Logs_Info("---finished read response-------------");

					command.MbsReply = MbsReplay2;
					command.ResponseParameters = ResponseParameters2;
				}

				// The received bytes are stored as-is; the callers run DeCompressFile afterwards
				// to fill FileBytesDeCompressed.
				command.FileBytesCompressed = FileBytes;

				l1SubSuccess = true;
			}
			catch (Exception ex)
			{
				l1SubSuccess = false;
				LoggerCS.Logs_Exception(ex.ToString());
			}
		}

		#endregion --- types of command outputs we might expect ---

		#region --- low level string parsing and control ---

		//0 - position of "150 EnterDataNow 44"
		private int GetZeroParameterAsInt(string[] ParsedRxTextMessage)
		{
			// Returns the first token as an int, or -1 when there is no token. Int32.TryParse
			// writes 0 on failure, so a non-numeric token gives 0, not -1.
			int returnVal = -1;

			if ((ParsedRxTextMessage != null) && (ParsedRxTextMessage.Length >= 1))
			{
				Int32.TryParse(ParsedRxTextMessage[0], out returnVal);
			}

			return returnVal;
		}

		//1 - position of "150 EnterDataNow 44"
		private int GetFirstParameterAsInt(string[] ParsedRxTextMessage)
		{
			// Returns the second token as an int, e.g. tokens "150" "1234" give 1234. A missing
			// token gives -1 and a non-numeric one gives 0, because TryParse resets its output.
			int returnVal = -1;

			if ((ParsedRxTextMessage != null) && (ParsedRxTextMessage.Length >= 2))
			{
				Int32.TryParse(ParsedRxTextMessage[1], out returnVal);
			}

			return returnVal;
		}

		//1 - position of "150 servername01-00001 (STR)"
		private string GetFirstParameterAsString(string[] ParsedRxTextMessage)
		{
			// Returns the second token unchanged, or null when the reply has fewer than two
			// tokens.
			String returnVal = null;

			if ((ParsedRxTextMessage != null) && (ParsedRxTextMessage.Length >= 2))
			{
				returnVal = ParsedRxTextMessage[1];
			}

			return returnVal;
		}


		#endregion --- low level string parsing and control ---

		#region --- mbsip server return values ---

		/// <summary>
		/// Reads reply lines until one is not a continuation ("++OK" or "--ERR"), with at most five
		/// lines. It returns that last line's kind and its tokens split on spaces and commas, so
		/// "+OK a,b" gives "+OK", "a", "b". If five continuation lines arrive, the fifth one's kind
		/// is returned as the result.
		/// </summary>
		private void ReadInMbsipReplay(out MbsipReplay MbsReplay, out string[] ResponseParameters)
		{
			MbsReplay = MbsipReplay.Null;
			ResponseParameters = null;

			try
			{
				MbsipReplay MbsipCurrentReplay = MbsipReplay.Null;
				string[] tempArr = null;
				int reruns = 0;

				do
				{
					reruns++;
					string Line = null;
					ReadInLineOfTextWithoutCrLf(out Line);

					MbsipCurrentReplay = MbsipReplay.Null;
					tempArr = null;
					// An empty or null line, including one from a timeout, gives kind Null and no
					// tokens, which every caller treats as not OK.
					if (!String.IsNullOrEmpty(Line))
					{
						tempArr = Line.Split(new char[] { ' ', ',' });

						string leadReplay = tempArr[0];
						if (!String.IsNullOrEmpty(leadReplay))
						{
							MbsipCurrentReplay = recognizeReplay(leadReplay);
						}
					}

					if ((MbsipCurrentReplay != MbsipReplay.OK_Continue) &&
						(MbsipCurrentReplay != MbsipReplay.Error_Continue))
					{
						break;
					}

				}
				while (reruns < 5);

				MbsReplay = MbsipCurrentReplay;
				ResponseParameters = tempArr;


			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
			}
		}

		/// <summary>
		/// Maps a reply's first token to its kind. "+OK" and "-ERR" are final, "++OK" and "--ERR"
		/// mark continuation lines, and any integer such as "150" is Number. Anything else stays
		/// Null. The prefix checks cannot collide because "++OK" does not start with "+OK" and
		/// "--ERR" does not start with "-ERR".
		/// </summary>
		private MbsipReplay recognizeReplay(string leadReplay)
		{
			MbsipReplay MbsipCurrentReplay = MbsipReplay.Null;
			try
			{
				//replies begin with "+OK" or "-ERR"; replies beginning with "++OK" or "--ERR"
				//are sub-replies followed by more replies
				if (leadReplay.StartsWith("+OK"))
				{
					MbsipCurrentReplay = MbsipReplay.OK;
				}
				else if (leadReplay.StartsWith("++OK"))
				{
					MbsipCurrentReplay = MbsipReplay.OK_Continue;
				}
				else if (leadReplay.StartsWith("-ERR"))
				{
					MbsipCurrentReplay = MbsipReplay.Error;
				}
				else if (leadReplay.StartsWith("--ERR"))
				{
					MbsipCurrentReplay = MbsipReplay.Error_Continue;
				}

				//numeric replies like "150 EnterDataNow 44"
				if (MbsipCurrentReplay == MbsipReplay.Null)
				{
					// Only consulted when no prefix matched, so a token like "-12" also counts as
					// a number reply.
					bool isItNumber = false;
					int testVal = 0;
					isItNumber = Int32.TryParse(leadReplay, out testVal);
					if (isItNumber)
					{
						MbsipCurrentReplay = MbsipReplay.Number;
					}
				}

			}
			catch (Exception ex)
			{
				LoggerCS.Logs_Exception(ex.ToString());
				MbsipCurrentReplay = MbsipReplay.Null;
			}
			return MbsipCurrentReplay;
		}

		#endregion --- mbsip server return values ---
	}
}
