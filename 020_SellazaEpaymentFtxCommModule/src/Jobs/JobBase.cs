/*
 * Provides the shared base for communication jobs that run one batch log and its items. A subclass
 * supplies login, logout and item execution, while the base records state, files and sessions
 * through IFtxIntraService and writes trace output through IFtxLogManager. The expected order is
 * the constructor, then SetData to bind the service, logger, batch, item and contract, then Start,
 * the per-item work and Terminate. Most members read the fields that SetData fills and change
 * those DTOs in place before saving them. Dispose confirms the batch log synchronously, and
 * helpers build XML detail texts and default file names per session type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.ServiceContracts;
using ZalviRia.ServiceContracts;


namespace Sellaza.Epayment.Ftx.CommModule.Jobs
{
	public abstract class JobBase : IDisposable
	{
		/// <summary>
		/// Guards Dispose so that the confirm-and-suppress sequence runs at most once per instance.
		/// </summary>
		private bool _disposed;
		/// <summary>
		/// The only field set by the constructor; the ones below stay null until SetData runs.
		/// </summary>
		protected readonly IHelperManager SpecificPlatform;
		protected IFtxIntraService FtxIntraService;
		protected IFtxLogManager FtxLogger;
		protected BatchLogItemDTO BatchLogItemDto;
		protected BatchLogDTO BatchLogDto;
		protected ContractDetailDTO ContractDetailDto;
		protected string LanguageCode;
		protected LogType LogType;
		
		/// <summary>
		/// The state a subclass reports here is what Start writes into BatchLogDto.State.
		/// </summary>
		public abstract ExecStateDTO UserInteractionRequired { get; }
		internal abstract string GetSwCode();
		internal abstract string GetSwVersion();

        public abstract Task<ExeResult> ExecLogin(BatchLogItemDTO item);
		public abstract Task<bool> IsLoginRequiredTask();
		public abstract Task ExecLogout();
		public abstract Task ExecuteBatchLogItem(BatchLogItemDTO item);

		protected JobBase(IHelperManager specificPlatform)
		{
			SpecificPlatform = specificPlatform;
		}

		/// <summary>
		/// The finalizer passes false, so ConfirmLog and its service call run only on an explicit
		/// Dispose.
		/// </summary>
		~JobBase()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			if (!_disposed)
			{
				// Dispose(true) may throw from ConfirmLog, and in that case _disposed stays false
				// and finalization is not suppressed.
				Dispose(true);
				GC.SuppressFinalize(this);
				_disposed = true;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The async ConfirmLog runs on the thread pool and is waited on, because Dispose
				// must stay synchronous. A failure arrives wrapped in an AggregateException from
				// Wait.
				var task = Task.Run(async () => {
					await ConfirmLog();
				});
				task.Wait();
			}
		}

        /// <summary>
        /// Must run before nearly every other member, because they dereference the service, logger
        /// and DTO fields bound here. It returns an already completed task.
        /// </summary>
        public virtual Task SetData(IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, BatchLogDTO batchLogDto, BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetailDto, string languageCode, LogType logType)
        {
            FtxIntraService = ftxIntraService;
            FtxLogger = ftxLogger;

            BatchLogDto = batchLogDto;
            BatchLogItemDto = batchLogItem;
            ContractDetailDto = contractDetailDto;
            if (!string.IsNullOrEmpty(languageCode))
            {
                // LanguageCode is either 'de', 'en', 'fr' or 'it'
                switch (languageCode.Substring(0, 1))
                {
                    case "f":
                        LanguageCode = "fr";
                        break;

                    case "e":
                        LanguageCode = "en";
                        break;

                    case "i":
                        LanguageCode = "it";
                        break;

                    default:
                        LanguageCode = "de";
                        break;
                }
            }
            else
            {
                LanguageCode = "de";
            }
            LogType = logType;

            return Task.FromResult(0);
        }

        /// <summary>
        /// Without a service bound, for example when SetData was never called, this does nothing.
        /// That lets Dispose run on an unconfigured job.
        /// </summary>
        public async Task ConfirmLog()
        {
            if (FtxIntraService != null)
            {
                await FtxLogger.DebugTask(LogType.Application,
                                "Call FtxIntraService.UpdateFile: BatchLogDTO.Id = \"{0}\" BatchLogDTO.LogId = \"{1}\"",
                                BatchLogDto.Id, BatchLogDto.LogId);

                await FtxIntraService.UpdateFile(BatchLogDto.LogId);
            }
        }

		/// <summary>
		/// When no service is bound, this variant only writes two debug lines and returns.
		/// Otherwise a failure in UpdateFile is logged as fatal and rethrown.
		/// </summary>
		public async Task ConfirmLog(LogType logType)
		{
			if (FtxIntraService == null)
			{
				await FtxLogger.DebugTask(logType, "FtxIntraService is NULL");

				await FtxLogger.DebugTask(logType, "LogType = \"{0}\"  Exit ConfirmLog", logType);
			}
			else
			{
				// The exception is captured so the fatal log can be awaited outside the catch
				// block. Throw then rethrows it with its original stack trace.
				ExceptionDispatchInfo sourceException = null;

				try
				{
					await FtxLogger.DebugTask(logType, "Call FtxIntraService.UpdateFile: BatchLogItemDTO.LogId = \"{0}\"", BatchLogDto.LogId);
					await FtxIntraService.UpdateFile(BatchLogDto.LogId);
				}
				catch (Exception ex)
				{
					sourceException = ExceptionDispatchInfo.Capture(ex);
				}

				if (sourceException != null)
				{
					await FtxLogger.FatalExceptionTask(logType, sourceException.SourceException,
													   "Exception in FtxIntraService.UpdateFile");
					sourceException.Throw();
				}
			}
		}

        /***
         * <remarks>
         *  To be overwritten!!!
         * </remarks>
         */
        public virtual async Task Start(LogType logType)
        {
            // The batch starts in whichever run state the subclass reports, and StartedAt uses
            // local time.
            BatchLogDto.State = UserInteractionRequired;
            BatchLogDto.StartedAt = DateTime.Now;
            await SaveTask(BatchLogDto, logType);
        }

        /// <summary>
        /// Both state setters only change BatchLogDto.State and save it, and the logGuid argument
        /// is not read.
        /// </summary>
        public async Task SetStateAttended(LogType logType, string logGuid)
        {
            BatchLogDto.State = ExecStateDTO.RunAttended;
            await SaveTask(BatchLogDto, logType);
        }

		public async Task SetStateUnattended(LogType logType, string logGuid)
		{
			BatchLogDto.State = ExecStateDTO.RunUnattended;
			await SaveTask(BatchLogDto, logType);
		}

		/// <summary>
		/// Logout runs only after a successful login. ConfirmLog then comes before the final state
		/// save, so if it throws the batch state is left unsaved.
		/// </summary>
		public async Task Terminate(bool isLoginSuccessful, bool failed, LogType logType)
		{
            if (isLoginSuccessful)
            {
                await ExecLogout();
            }

            await FtxLogger.DebugTask(logType, "Confirm log");
            await ConfirmLog(logType);

            // A batch already marked Done or Failed keeps that state and its FinishedAt. The
            // failed flag only decides the outcome of a batch that is still running.
            if (BatchLogDto.State != ExecStateDTO.Done && BatchLogDto.State != ExecStateDTO.Failed)
            {
                BatchLogDto.State = (failed) ? ExecStateDTO.Failed : ExecStateDTO.Done;
                BatchLogDto.FinishedAt = DateTime.Now;

                await SaveTask(BatchLogDto, logType);
            }
		}

		/// <summary>
		/// Returns true when a proxy is configured and at least one of its user id or password is
		/// non-blank. A proxy with both blank counts as no login.
		/// </summary>
		public bool UseHttpLogin()
		{
			if (ContractDetailDto.Proxy == null)
			{
				return false;
			}

			if (string.IsNullOrWhiteSpace(ContractDetailDto.Proxy.Userid)
                && string.IsNullOrWhiteSpace(ContractDetailDto.Proxy.Password))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns null whenever UseHttpLogin is false, so callers must handle a missing
		/// credential.
		/// </summary>
		public NetworkCredential GetNetworkCredential()
		{
			if (!UseHttpLogin())
			{
				return null;
			}

            return new NetworkCredential(ContractDetailDto.Proxy.Userid, ContractDetailDto.Proxy.Password);
		}
		
		/// <summary>
		/// The literal strings "{0}" and "{1}" are passed as format arguments 2 and 3, so the XML
		/// comment keeps them as placeholders. For example, rc 5 and text "x" give "Code: {0}
		/// ({1})" in the comment, with 5 in P0 and x in P1.
		/// </summary>
		public string GetDetailInfo(int rc, string errorText, string zkbAuftragId, LogType logType)
		{
			try
			{
				// A blank order id gives the shorter document. Otherwise an extra XML comment line
				// carries the id.
				if (string.IsNullOrWhiteSpace(zkbAuftragId))
				{
					// The returned task of InfoTask is not awaited here, since this method is
					// synchronous.
					FtxLogger.InfoTask(logType, "DetailInfo:\r\n\t\trc: {0},\r\n\t\ttext: {1}", rc, errorText);

					return string.Format("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>\r\n<!--Cd 48: 'Rückmeldung Kommunkationsmodul: Code: {2} ({3})' -->\r\n<TCd><Cd>48</Cd><PCt>2</PCt><PL><P0><![CDATA[{0}]]></P0><P1><![CDATA[{1}]]></P1></PL></TCd>", rc, errorText, "{0}", "{1}");
				}

				FtxLogger.InfoTask(logType, "DetailInfo:\r\n\t\trc: {0},\r\n\t\ttext: {1}\r\n\t\tauftrag-Id: {2}", rc, errorText, zkbAuftragId);

				return string.Format("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>\r\n<!--Cd 48: 'Rückmeldung Kommunkationsmodul: Code: {2} ({3})' -->\r\n<!--ZKB AuftragId: '{4}' -->\r\n<TCd><Cd>48</Cd><PCt>2</PCt><PL><P0><![CDATA[{0}]]></P0><P1><![CDATA[{1}]]></P1></PL></TCd>", rc, errorText, "{0}", "{1}", zkbAuftragId);
			}
			catch (Exception ex)
			{
				// On any formatting or logging failure, the caller receives the exception message
				// in place of the XML document.
				return ex.Message;
			}
		}

		/// <summary>
		/// Builds the same XML as the instance overload without an order id and without logging.
		/// </summary>
		public static string GetDetailInfo(int rc, string errorText)
		{
			return string.Format("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>\r\n<!--Cd 48: 'Rückmeldung Kommunkationsmodul: Code: {2} ({3})' -->\r\n<TCd><Cd>48</Cd><PCt>2</PCt><PL><P0><![CDATA[{0}]]></P0><P1><![CDATA[{1}]]></P1></PL></TCd>",
                                 rc, 
                                 errorText,
                                 "{0}", "{1}");
		}

        public static string GetDetailInfo(ExeResult result)
        {
            string message = string.Empty;

            // A non-empty bank response message wins; otherwise the result's description is used,
            // and the result code always goes into P0.
            if (result.BankResponse != null && !string.IsNullOrEmpty(result.BankResponse.Message))
            {
                message = result.BankResponse.Message;
            }
            else
            {
                message = result.Result.ResultDescription;
            }
            return string.Format("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>\r\n<!--Cd 48: 'Rückmeldung Kommunkationsmodul: Code: {2} ({3})' -->\r\n<TCd><Cd>48</Cd><PCt>2</PCt><PL><P0><![CDATA[{0}]]></P0><P1><![CDATA[{1}]]></P1></PL></TCd>", 
				                 result.Result.ResultCode, 
				                 message,
				                 "{0}", "{1}");
        }
        
		/// <summary>
		/// Makes the contract's session list match allowedSessions in two passes and saves once,
		/// only when something changed. For example, allowed [200] with sessions {200 disallowed,
		/// 201 allowed} makes 200 allowed and 201 disallowed, then makes one save call.
		/// </summary>
		public async Task SaveSessions(List<int> allowedSessions, string logGuid, LogType logType)
		{
			await FtxLogger.DebugTask(logType, "Entered SaveSessions");

			await FtxLogger.DebugTask(logType, "Iterate thru the list of allowed sessions");

			var changed = false;

			// A duplicate id in allowedSessions finds the session added on its first occurrence,
			// so no second entry is created.
			foreach (var allowedSession in allowedSessions)
			{
				await FtxLogger.DebugTask(logType, "AllowedSession = \"{0}\"", allowedSession);

				var session = ContractDetailDto.Sessions.Find(s => ((int)s.Type) == allowedSession);

				await FtxLogger.DebugTask(logType, "FoundSession = \"{0}\"", (session != null));

				if (session == null)
				{
					// A missing session is added as both active and allowed, with a placeholder
					// name.
					var sessionDto = new SessionDTO
										 {
											 Type = (SessionTypeDTO)allowedSession,
											 IsActive = true,
											 IsAllowed = true,
											 Name = "???"
										 };

					await FtxLogger.DebugTask(logType, "Add AllowedSession =\"{0}\" into ContractDetailDTO.Sessions!", allowedSession);

					ContractDetailDto.Sessions.Add(sessionDto);

					changed = true;
				}
				else
				{
					if (session.IsAllowed == false)
					{
						await FtxLogger.DebugTask(logType, "Change IsAllowed = \"false\" into IsAllowed = \"true\"!");

						session.IsAllowed = true;
						changed = true;
					}
				}
			}

			await FtxLogger.DebugTask(logType, "Iterate thru the list ContractDetailDto.Sessions");

			// Sessions added in the first pass are in the allowed list, so this pass leaves them
			// alone. An empty allowedSessions disallows every allowed session.
			foreach(var session in ContractDetailDto.Sessions)
			{
				await FtxLogger.DebugTask(logType, "SessionDTO.Type = \"{0}\" SessionDTO.IsAllowed = \"{1}\" SessionDTO.IsActive = \"{2}\"",
								session.Type, session.IsAllowed, session.IsActive);

				// This pass only switches sessions from allowed to disallowed, and IsActive is
				// never changed here.
				if (session.IsAllowed == true)
				{
					if (-1 == allowedSessions.FindIndex(s => s == (int)session.Type))
					{
						await FtxLogger.DebugTask(logType, "SessionDTO.Name = \"{0}\"  SessionDTO.IsAllowed = \"false\"", session.Name); 
						
						session.IsAllowed = false;

						changed = true;
					}
				}
			}

			if (changed)
			{
				await FtxLogger.DebugTask(logType, "Call FtxIntraService.SaveContract");

				await FtxIntraService.SaveContractSessions(ContractDetailDto.Id, ContractDetailDto.Sessions);
			}

			await FtxLogger.DebugTask(logType, "Exit SaveSessions");
		}

        /// <summary>
        /// Result of GetSourceFile; both fields stay empty when no file matches.
        /// </summary>
        public struct GetSourceFileRc
        {
            public string FileName;
            public Guid FileId;
        }
		
		/// <summary>
		/// Returns the first file id on the batch item whose stored format equals the extension,
		/// ignoring case, together with its path. One GetFileInfo call is made per id until a match
		/// is found.
		/// </summary>
		public async Task<GetSourceFileRc> GetSourceFile(String extension, LogType logType, string logGuid)
		{
			var result = new GetSourceFileRc
							 {
								 FileName = String.Empty,
								 FileId = Guid.Empty
							 };

			var upperExt = extension.ToUpper();

			foreach (var fileId in BatchLogItemDto.FileIds)
			{
				if ((await FtxIntraService.GetFileInfo(fileId)).Format.ToUpper() == upperExt.ToUpper())
				{
					result.FileId = fileId;

					await FtxLogger.DebugTask(logType, "LogGuid = \"{0}\" FileId = \"{1}\" Message = \"Call FtxIntraService.GetFilePath\"",
											  logGuid, fileId);
					
					var s = await FtxIntraService.GetFilePath(fileId);

                    result.FileName = s;

                    await FtxLogger.InfoTask(logType, "LogGuid = \"{0}\" FileName = \"{1}\"", logGuid, result.FileName);
					return result;
				}
			}

			// With no match, FileName is String.Empty and FileId is Guid.Empty, which callers can
			// test for.
			await FtxLogger.InfoTask(logType, "Extension = {0} Message = \"Cannot find file to send!\"", upperExt);
			return result;
		}

		public async Task<GetSourceFileRc> GetSourceFile(FileExtension extension, LogType logType, string logGuid)
		{
			// Matching uses the enum member's name, upper-cased.
			var ext = extension.ToString().ToUpper();
			return await GetSourceFile(ext, logType, logGuid);
		}

		/// <summary>
		/// Reads the "acceptseq" value from the item's parameter XML, passing "y" or "n" from
		/// defaultWert as the last argument. Only a single 'Y' or 'y' yields true, so a value such
		/// as "yes" or an empty string yields false.
		/// </summary>
		public bool GetAcceptSeq(bool defaultWert)
		{
			var acceptSeq = XmlUtil.GetAttributeValue(BatchLogItemDto.Parameter, "acceptseq", "value", defaultWert ? "y" : "n");

			if (acceptSeq.Length != 1)
			{
				return false;
			}

			var c = acceptSeq[0];
			if (c == 'Y' || c == 'y')
			{
				return true;
			}

			return false;
		}

		public void AddFile2BatchLogItem(string fileContent, string fileName, string extension)
		{
			// Blocks the caller until the whole sequence finishes. GetResult rethrows a failure
			// from any step without wrapping it.
			Task.Run(async () => {
			// Create the file record first, write the content to its path, then list the id and
			// save, so the saved item refers to a written file; an unwritten file is not listed.
			var fileId = await FtxIntraService.CreateEmptyFile(ContractDetailDto.Id, BatchLogItemDto.Id, fileName, "recData", fileName, "recData", extension);
			var fileName2 = await FtxIntraService.GetFilePath(fileId);

			// If the write fails, the method returns quietly and the file record created above
			// stays in place.
			if (!await SpecificPlatform.FileManager.Write(fileName2, fileContent))
			{
				return;
			}
			
			BatchLogItemDto.FileIds.Add(fileId);

			await FtxIntraService.UpdateFile(fileId);
			await FtxIntraService.SaveBatchLogItem(BatchLogItemDto);
			}).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Checks each listed file against disk. Missing files and ids whose lookup throws are only
		/// dropped from the item's list, and zero-length files are dropped and also deleted through
		/// the service. Files with content get UpdateFile.
		/// </summary>
		public void CheckBatchLogItemFileIds()
		{
			Task.Run(async () => {
			// Removals wait until after the loop, so FileIds is not changed while it is being
			// enumerated.
			var deletable = new Stack<Guid>();
			var notDeletable = new Stack<Guid>();

			foreach (var fileId in BatchLogItemDto.FileIds)
			{
				try
				{
					var fileName = await FtxIntraService.GetFilePath(fileId);

					var exists = await SpecificPlatform.FileManager.Exists(fileName);
					if (!exists)
					{
						deletable.Push(fileId);
						continue;
					}

					var details = await SpecificPlatform.FileManager.GetDetails(fileName);
					if (details.Size == 0)
					{
						notDeletable.Push(fileId);
						continue;
					}

					await FtxIntraService.UpdateFile(fileId);
				}
				catch(Exception)
				{
					deletable.Push(fileId);
				}
			}

			while(deletable.Count > 0)
			{
				var fileId = deletable.Pop();
				BatchLogItemDto.FileIds.Remove(fileId);
			}

			// Only entries pushed for zero-length files reach DeleteFile. The batch item itself is
			// not saved here.
			while(notDeletable.Count > 0)
			{
				var fileId = notDeletable.Pop();
				
				BatchLogItemDto.FileIds.Remove(fileId);
				await FtxIntraService.DeleteFile(fileId);
			}
			}).GetAwaiter().GetResult();
		}

		public struct GetFileDefRc
		{
			public string Extension;
			public string FileName;
		}

		/// <summary>
		/// Bank-specific mappings are tried first, and anything they don't match falls through to
		/// the defaults below. For example, bank "700" with InMt940 still yields "940" and
		/// "MT940.txt".
		/// </summary>
		public GetFileDefRc GetJobFilenameDefault(SessionTypeDTO type)
        {
            if (ContractDetailDto.BankId == "700")
            {
                // ZKB
                switch (type)
                {
                    case SessionTypeDTO.InExch:
                        return new GetFileDefRc { Extension = "EXCH.ZKB", FileName = "ExchZkb.xml" };

                    case SessionTypeDTO.InDtaPtk:
                        return new GetFileDefRc { Extension = "PTK.DTA.ZKB", FileName = "DtaZkb.xml" };

                    case SessionTypeDTO.InLsvXml:
                        return new GetFileDefRc { Extension = "PTK.LSV.ZKB", FileName = "LsvZkb.xml" };

                    case SessionTypeDTO.InEDoc:
                        return new GetFileDefRc { Extension = "EDOC.CONTENT.ZKB", FileName = "Content.xml" };

                    case SessionTypeDTO.InProtMulti:
                        return new GetFileDefRc { Extension = "PTK.MULTI.ZKB", FileName = "MultiZkb.xml" };
                }
            }

            if (ContractDetailDto.Type == ContractTypeDTO.SellazaEBanking)
            {
                if (ContractDetailDto.BankId == "4835" || ContractDetailDto.BankId == "5881")
                {
                    // Applies only when the contract type and one of the two bank ids both match.
                    if ((int)type == 0xD8)
                    {
                        return new GetFileDefRc { Extension = "PTK.DTA.CS", FileName = "DtaPtk.zip" };
                    }
                }
            }
            if (ContractDetailDto.BankId == "230")
            {
                // UBS
                switch (type)
                {
                    case SessionTypeDTO.OutDta:    // 0x64:  // Esher Upload
                    case SessionTypeDTO.OutMt10X:  // 0x65:  // Esher Download
                    case SessionTypeDTO.OutLsv: // 0x69:  // StartOrderFile Upload
                    case SessionTypeDTO.OutDtaOhne: // 0x72:  // StartOrderFile Download
                        return new GetFileDefRc { Extension = "UBS.ACK", FileName = "Ack.txt" };
                }
            }
            // Default values:
            switch (type)
            {
                case SessionTypeDTO.InMt940:           // 0xC8: // Accountstatements 
                    return new GetFileDefRc { Extension = "940", FileName = "MT940.txt" };

                case SessionTypeDTO.InMt942Vm:               // 0xDC: // Financial statements Vermögenverwaltung   - intern   MT942 -
                    return new GetFileDefRc { Extension = "942.VM", FileName = "MT942Vm.txt" };

                case SessionTypeDTO.InMt942Intra:        // 0xDA: // Accountstatements Internal Use            - intern   MT942 -
                    return new GetFileDefRc { Extension = "942.INT", FileName = "MT942Int.txt" };

                case SessionTypeDTO.InEsr:    // 0xC9: // SingelOrders
                case SessionTypeDTO.InIpILsvXml:             // 0xf0: // Swift Mini-Statement (Payment Status Info) - Ax2.1 -
                    return new GetFileDefRc { Extension = "ESR", FileName = "ESRBVR.txt" };

                case SessionTypeDTO.InMt571:        // 0xCC: // Inkasso
                    return new GetFileDefRc { Extension = "571", FileName = "MT571.txt" };

                case SessionTypeDTO.InMt513:       // 0xE4: // Swift Order (sst) Upload
                    return new GetFileDefRc { Extension = "513", FileName = "MT513.txt" };

                case SessionTypeDTO.InMt515:       // 0xE5: // Swift Order (sst) Download
                    return new GetFileDefRc { Extension = "515", FileName = "MT515.txt" };

                case SessionTypeDTO.InMt535:          // 0xE6: // ESWDirect - Parametrisierung
                    return new GetFileDefRc { Extension = "535", FileName = "MT535.txt" };

                case SessionTypeDTO.InMt536:        // 0xE7: // ESWDirect - Trust Parametrisierung
                    return new GetFileDefRc { Extension = "536", FileName = "MT536.txt" };

                case SessionTypeDTO.InMt537:       // 0xE8: // ESWDirect - Trust Auftrag an Bank
                    return new GetFileDefRc { Extension = "537", FileName = "MT537.txt" };

                default:
                    // Unlisted types derive both names from the numeric value, so type 300 yields
                    // "SESSION.300" and "Session.300.Txt".
                    return new GetFileDefRc { Extension = string.Format("SESSION.{0}", (int)type), FileName = string.Format("Session.{0}.Txt", (int)type) };
            }
        }

        /// <summary>
        /// The batch item is saved only if it listed the id, but the file is deleted through the
        /// service in every case.
        /// </summary>
        public async Task DeleteFile(Guid fileId)
        {
            if (BatchLogItemDto.FileIds.Contains(fileId))
            {
                BatchLogItemDto.FileIds.Remove(fileId);
                await FtxIntraService.SaveBatchLogItem(BatchLogItemDto);
            }
            await FtxIntraService.DeleteFile(fileId);
        }

		/// <summary>
		/// Joins sequence and id with a hyphen, so sequence 3 yields "3-" followed by the item's
		/// id.
		/// </summary>
		public string GetOrderNo(BatchLogItemDTO item)
		{
			return string.Format("{0}-{1}", item.Sequence, item.Id);
		}

		/// <summary>
		/// FinishedAt and DetailInfo are always set, but a status not listed in the switch leaves
		/// item.State as it was.
		/// </summary>
		public void UpdateState(BatchLogItemDTO item, ExeResult result)
		{
			item.FinishedAt = DateTime.Now;
			item.DetailInfo = GetDetailInfo(result);

			switch (result.Status)
			{
				case ExeStatus.IspTerminate:    // Fall thru
				case ExeStatus.IspFatalError:
					item.State = ItemExecStateDTO.Failed;
					break;

				case ExeStatus.IspError:
					item.State = ItemExecStateDTO.DoneWithWarning;
					break;

				case ExeStatus.IspNoMoreData:
					item.State = ItemExecStateDTO.DoneNoData;
					break;

				case ExeStatus.IspContinue:
					item.State = ItemExecStateDTO.Done;
					break;
			}
		}

		/// <summary>
		/// Same capture, log and rethrow pattern as ConfirmLog, applied to saving a batch item.
		/// </summary>
		public async Task SaveTask(BatchLogItemDTO batchLogItem, LogType logType)
		{
			ExceptionDispatchInfo sourceException = null;

			await FtxLogger.DebugTask(logType, "Call FtxIntraService.SaveBatchLogItem: BatchLogItemDTO.Id = \"{0}\" BatchLogItemDTO.State = \"{1}\"",
									  batchLogItem.Id, batchLogItem.State);

			try
			{
				await FtxIntraService.SaveBatchLogItem(batchLogItem);
			}
			catch (Exception ex)
			{
				sourceException = ExceptionDispatchInfo.Capture(ex);
			}

			if (sourceException != null)
			{
				await FtxLogger.FatalExceptionTask(logType, sourceException.SourceException,
												   "Exception in FtxIntraService.SaveBatchLogItem");
				sourceException.Throw();
			}
		}

		/// <summary>
		/// Same pattern for the batch log itself; Start, SetState* and Terminate all save through
		/// this overload.
		/// </summary>
		public async Task SaveTask(BatchLogDTO batchLog, LogType logType)
		{
			ExceptionDispatchInfo sourceException = null;

			await FtxLogger.DebugTask(logType, "Call SaveBatchLog: BatchLogDTO.Id = \"{0}\" BatchLogDTO.State = \"{1}\"",
									  batchLog.Id, batchLog.State);

			try
			{
				await FtxIntraService.SaveBatchLog(batchLog);
			}
			catch (Exception ex)
			{
				sourceException = ExceptionDispatchInfo.Capture(ex);
			}

			if (sourceException != null)
			{
				await FtxLogger.FatalExceptionTask(logType, sourceException.SourceException,
												   "Exception in FtxIntraService.SaveBatchLog");
				sourceException.Throw();
			}
		}

		/// <summary>
		/// Uses the LogType field from SetData rather than a parameter. It saves only when an
		/// active session becomes inactive.
		/// </summary>
		protected async Task SetSessionInactive(SessionTypeDTO sessionType)
		{
			await FtxLogger.DebugTask(LogType, "Enter SetSessionInactive: SessionTypeDTO = \"{0}\" ContractDetailDTO.Id = \"{1}\"",
									  sessionType, ContractDetailDto.Id);
			ExceptionDispatchInfo exceptionDispatchInfo = null;
			try
			{
				// SingleOrDefault throws when more than one session has this type. That exception
				// is caught, logged as fatal and rethrown below.
				var session = ContractDetailDto.Sessions.SingleOrDefault(session2 => session2.Type == sessionType);
				if (session != null)
				{
					if (session.IsActive)
					{
						await FtxLogger.DebugTask(LogType, "Change active session into inactive SessionDTO.Name = \"{0}\"", session.Name);

						session.IsActive = false;
						await FtxLogger.DebugTask(LogType, "Call FtxIntraService.SaveContract");

						await FtxIntraService.SaveSession(ContractDetailDto.Id, session);
					}
				}
			}
			catch (Exception ex)
			{
				exceptionDispatchInfo = ExceptionDispatchInfo.Capture(ex);
			}

			if (exceptionDispatchInfo != null)
			{
				await FtxLogger.FatalExceptionTask(LogType, exceptionDispatchInfo.SourceException,
												   "Exception in SetSessionInactive");
				exceptionDispatchInfo.Throw();
			}

			// Reached only on success, because a captured exception is rethrown before this line.
			await FtxLogger.DebugTask(LogType, "Exit SetSessionInactive");
		}
	}
}
