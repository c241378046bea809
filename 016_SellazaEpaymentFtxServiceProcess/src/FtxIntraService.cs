/*
 * Exposes the FTX internal operations (file records, contracts, sessions, challenge signing, batch
 * logs and batch user-input dialogs) as async service methods that each forward to a single
 * FtxIntraImpl instance. The constructors turn the batch id into a Guid and hand it to Init with
 * the token, connection string and culture. InitImpl builds a helper factory from the connection
 * string and service context, creates the implementation and stores it in the base-class fields
 * too, so the whole service hierarchy shares one object. Every operation catches any exception and
 * throws what StandardFaultException builds from it, and all but the two signing methods run
 * inside a Tracer scope. The implementation must exist before any operation is called, because
 * each method uses the field without a null check.
 */
namespace Sellaza.Epayment.Ftx.Service.ProcessLogic
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	using Sellaza.Epayment.Common.Service;
	using Sellaza.Epayment.Ftx.Implementation.ProcessLogic;
	using Sellaza.Epayment.Ftx.InternalContracts;

	using ZalviRia;

	/// <summary>
	/// FTX service implementation class.
	/// </summary>
	public class FtxIntraService : FtxCommService, IFtxIntraService
	{
		#region Private Fields

		/// <summary>
		/// The one implementation behind every operation below; it stays null until InitImpl
		/// assigns it.
		/// </summary>
		private FtxIntraImpl _ftxIntraImpl;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the FtxIntraService class.
		/// </summary>
		public FtxIntraService()
		{
			// DO NOT call base.ServiceContext BaseCommunicationService!
		}

		/// <summary>
		///  Initializes a new instance of the FtxIntraService class.
		/// </summary>
		/// <param name="ctx">FTX service context.</param>
		public FtxIntraService(ServiceContext ctx) : base(ctx)
		{}

		/// <summary>
		///  Initializes a new instance of the FtxIntraService class.
		/// </summary>
		/// <param name="token">service authentification token</param>
		/// <param name="batchLogId">batch ID</param>
		/// <param name="dbConnect">FTX service database connection string</param>
		/// <param name="culture">thread current culture</param>
		public FtxIntraService(string token, string batchLogId, string dbConnect, string culture)
		{
			// Init runs inside the tracer's using block, so the scope is disposed even when Init
			// or Guid.Parse throws.
			using (new Tracer("FtxIntraService.FtxIntraService"))
			{
				// Null, empty or whitespace-only text, such as "  ", means no batch and becomes
				// Guid.Empty; any other text must parse as a GUID, or Guid.Parse throws
				// FormatException before Init runs and outside any fault translation.
				if (string.IsNullOrWhiteSpace(batchLogId)) {
					Init(token, Guid.Empty, dbConnect, culture);
				} else {
					Init(token, Guid.Parse(batchLogId), dbConnect, culture);
				}
			}
		}

		/// <summary>
		///  Initializes a new instance of the FtxIntraService class.
		/// </summary>
		/// <param name="token">service authentification token</param>
		/// <param name="batchLogId">batch ID</param>
		/// <param name="dbConnect">FTX service database connection string</param>
		public FtxIntraService(string token, Guid batchLogId, string dbConnect, string culture)
		{
			// The Guid is passed on as given, so a caller with no batch passes Guid.Empty itself,
			// the same value the string overload produces for blank text.
			using (new Tracer("FtxIntraService.FtxIntraService"))
			{
				Init(token, batchLogId, dbConnect, culture);
			}
		}

		/// <summary>
		/// Creates the instances of the service helpers and implementation.
		/// </summary>
		override protected void InitImpl()
		{
			// Reads ConnectString and ServiceContext from the base class, so both must already
			// hold their values when this override runs.
			var helpFactory = new FtzalviRiaFactory(ConnectString, ServiceContext);
			this._ftxIntraImpl = new FtxIntraImpl(helpFactory);

			// Initializing upper-level classes sharing internal instances
			this._ftxCommImpl = _ftxIntraImpl;
			// The same object now fills both base-class slots and _ftxIntraImpl, so state changed
			// through an inherited operation is seen by the methods here and the reverse;
			// assigning a different object to only one of the three would split them.
			this._ftxBaseImpl = _ftxIntraImpl;
		}

		#endregion

		/// <summary>
		/// The await sits inside the try so a faulted task is caught here as well; returning the
		/// task without awaiting would let its exception bypass StandardFaultException. The
		/// exception is thrown from inside the using block, so the tracer is disposed afterwards.
		/// </summary>
		public async Task<FileInfoInternalDTO> GetFileInfoInternal (Guid fileId)
		{
			using (new Tracer(String.Format("FtxBaseService.GetFileInfoInternal(fileId[{0}])", fileId)))
			{
				try
				{
					return await _ftxIntraImpl.GetFileInfoInternal(fileId);
				}
				catch(Exception e)
				{
					// The helper returns an exception instead of throwing it, which is why the
					// call is preceded by throw; the caller receives whatever the helper builds
					// from e.
					throw StandardFaultException(e, true);
				}
			}
		}

		/// <summary>
		/// Same wrapper shape as GetFileInfoInternal with the id forwarded unchanged; what
		/// separates the two lookups is decided by the implementation.
		/// </summary>
		public async Task<FileInfoInternalDTO> FindFileInfoInternal (Guid fileId)
		{
			using (new Tracer(String.Format("FtxBaseService.FindFileInfoInternal(fileId[{0}])", fileId)))
			{
				try
				{
					return await _ftxIntraImpl.FindFileInfoInternal(fileId);
				}
				catch (Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		/// <summary>
		/// The implementation's list result is returned as is; no filtering or paging happens at
		/// this layer.
		/// </summary>
		public async Task<Common.DataContracts.ListResult<FileInfoInternalDTO>> GetAttachedFilesInternal (Guid parent)
		{
			using (new Tracer(String.Format("FtxBaseService.GetAttachedFilesInternal(parent[{0}]", parent)))
			{
				try
				{
					return await _ftxIntraImpl.GetAttachedFilesInternal(parent);
				}
				catch(Exception e)
				{
					throw StandardFaultException(e, true);
				}
			} 
		}

		/// <summary>
		/// tag is forwarded unchanged, null included, and is also written into the trace text.
		/// </summary>
		public async Task<Common.DataContracts.ListResult<FileInfoInternalDTO>> GetAttachedFilesInternalByTag (Guid parent, string tag)
		{
			using (new Tracer(String.Format("FtxBaseService.GetAttachedFilesInternalByTag(parent[{0}], tag[{1}])", parent, tag)))
			{
				try
				{
					return await _ftxIntraImpl.GetAttachedFilesInternalByTag(parent, tag);
				}
				catch(Exception e)
				{
					throw StandardFaultException(e, true);
				}
			} 
		}

		/// <summary>
		/// Returns the Guid produced by the implementation; the secure flag is the only parameter
		/// not shared with CreateEmptyFile.
		/// </summary>
		public async Task<Guid> RegisterFile (Guid contractId, Guid parentId, string origName, string origPath, string origNameShort, string origPathShort, string format, bool secure)
		{
			using (new Tracer(String.Format("FtxIntraService.RegisterFile(contractDi[{0}], parentId[{1}], origName[{2}], format[{3}]), secure[{4}]", contractId, parentId, origName, format, secure)))
			{
				try
				{
					return await _ftxIntraImpl.RegisterFile(contractId, parentId, origName, origPath, origNameShort, origPathShort, format, secure);
				}
				catch(Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		public async Task<Guid> CreateEmptyFile (Guid contractId, Guid parentId, string origName, string origPath, string origNameShort, string origPathShort, string format)
		{
			using (new Tracer(String.Format("FtxIntraService.CreateEmptyFile(contractDi[{0}], parentId[{1}], origName[{2}], format[{3}])", contractId, parentId, origName, format)))
			{
				try
				{
					return await _ftxIntraImpl.CreateEmptyFile(contractId, parentId, origName, origPath, origNameShort, origPathShort, format);
				}
				catch(Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		/// <summary>
		/// The path comes straight from the implementation, with no check or normalisation here.
		/// </summary>
		public async Task<string> GetFilePath (Guid fileId)
		{
			using (new Tracer(String.Format("FtxIntraService.GetFilePath(fileId[{0}])", fileId)))
			{
				try
				{
					return await _ftxIntraImpl.GetFilePath(fileId);
				}
				catch(Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		public async Task UpdateFile (Guid fileId)
		{
			using (new Tracer(String.Format("FtxIntraService.UpdateFile([{0}])", fileId)))
			{
				try
				{
					await _ftxIntraImpl.UpdateFile(fileId);
				}
				catch (Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		/// <summary>
		/// Both name forms are forwarded, but only the long one appears in the trace.
		/// </summary>
		public async Task SetOrigName (Guid fileId, string origNameLong, string origNameShort)
		{
			using (new Tracer(String.Format("FtxIntraService.SetOrigName([{0}], orgiNameLong[{1}])", fileId, origNameLong)))
			{
				try
				{
					await _ftxIntraImpl.SetOrigName(fileId, origNameLong, origNameShort);
				}
				catch(Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		/// <summary>
		/// As with SetOrigName, the short path is forwarded but left out of the trace text.
		/// </summary>
		public async Task SetOrigPath (Guid fileId, string origPathLong, string origPathShort)
		{
			using (new Tracer(string.Format("FtxIntraService.SetOrigPath(fileId[{0}], origPathLong[{1}])", fileId, origPathLong)))
			{
				try
				{
					await _ftxIntraImpl.SetOrigPath(fileId, origPathLong, origPathShort);
				}
				catch(Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		public async Task<ContractBaseDTO> GetContract (Guid contractId)
		{
			using (new Tracer(String.Format("FtxIntraService.GetContract(contractId[{0}])", contractId)))
			{
				try
				{
					return await _ftxIntraImpl.GetContract(contractId);
				}
				catch (Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		/// <summary>
		/// A null cExt is traced as null; a non-null one is traced by cExt.Contract.Id, read while
		/// building the tracer before the try block, so anything thrown there is not translated.
		/// </summary>
		public async Task SaveContract (ContractBaseDTO cExt)
		{
			using (new Tracer(String.Format("FtxIntraService.SaveContract(cExt[{0}])", (cExt != null ? cExt.Contract.Id.ToString() : null))))
			{
				try
				{
					await _ftxIntraImpl.SaveContract(cExt);
				}
				catch (Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		public async Task<Common.DataContracts.ListResult<DataContracts.SessionDTO>> GetContractSessions (Guid contractId)
		{
			using (new Tracer(string.Format("FtxIntraService.GetContractSessions(contractId[{0}])", contractId)))
			{
				try
				{
					return await _ftxIntraImpl.GetContractSessions(contractId);
				}
				catch (Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		/// <summary>
		/// t appears in the trace through its ToString form.
		/// </summary>
		public async Task<DataContracts.SessionDTO> FindSession (Guid contractId, DataContracts.SessionTypeDTO t)
		{
			using (new Tracer(String.Format("FindSession.SaveContractExt(contractId[{0}], t[{1}])", contractId, t)))
			{
				try
				{
					return await _ftxIntraImpl.FindSession(contractId, t);
				}
				catch (Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		public async Task SaveSession (Guid contractId, DataContracts.SessionDTO s)
		{
			// A null session is traced as null instead of its Type; the session itself is
			// forwarded unchanged.
			using (new Tracer(String.Format("FindSession.SaveContractExt(contractId[{0}], s[{1}])", contractId, (s != null ? s.Type.ToString() : null))))
			{
				try
				{
					await _ftxIntraImpl.SaveSession(contractId, s);
				}
				catch (Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		/// <summary>
		/// The whole sequence goes to the implementation in one call; nothing enumerates it at this
		/// layer.
		/// </summary>
		public async Task SaveContractSessions (Guid contractId, IEnumerable<DataContracts.SessionDTO> sessions)
		{
			using (new Tracer(string.Format("FtxIntraService.GetContractSessions(contractId[{0}])", contractId)))
			{
				try
				{
					await _ftxIntraImpl.SaveContractSessions(contractId, sessions);
				}
				catch (Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		/// <summary>
		/// Unlike the other wrappers, no Tracer scope is opened, so neither the certificate file
		/// name nor its password is formatted into a trace; only exception translation applies.
		/// </summary>
		public async Task<string> SignChallenge (string challengeString, string certFile, string certPwd)
		{
			try
			{
				return await _ftxIntraImpl.SignChallenge(challengeString, certFile, certPwd);
			}
			catch(Exception e)
			{
				throw StandardFaultException(e, true);
			}
		}

		/// <summary>
		/// Same as the file-based overload, except the certificate arrives as bytes in data.
		/// </summary>
		public async Task<string> SignChallenge(string challengeString, byte[] data, string certPwd)
		{
			try
			{
				return await _ftxIntraImpl.SignChallenge(challengeString, data, certPwd);
			}
			catch(Exception e)
			{
				throw StandardFaultException(e, true);
			}
		}

		/// <summary>
		/// The pending list for the contract is computed by the implementation and returned
		/// unchanged.
		/// </summary>
		public async Task<Common.DataContracts.ListResult<BatchLogInternalDTO>> GetPendingBatchLogList (Guid contractId)
		{
			using (new Tracer(string.Format("FtxIntraService.GetPendingBatchLogList(contractId[{0}])", contractId)))
			{
				try
				{
					return await _ftxIntraImpl.GetPendingBatchLogList(contractId);
				}
				catch (Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		/// <summary>
		/// Selects the next pending entry for the contract in the implementation; this layer adds
		/// no ordering of its own.
		/// </summary>
		public async Task<BatchLogInternalDTO> GetNextPendingBatchLog(Guid contractId)
		{
			using (new Tracer(string.Format("FtxIntraService.GetNextPendingBatchLog(contractId[{0}])", contractId)))
			{
				try
				{
					return await _ftxIntraImpl.GetNextPendingBatchLog(contractId);
				}
				catch (Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		/// <summary>
		/// Looks the entry up by its own id rather than by contract.
		/// </summary>
		public async Task<BatchLogInternalDTO> GetBatchLogInternalById(Guid batchLogId)
		{
			using (new Tracer(string.Format("FtxCommService.GetBatchLogInternalById(batchLogId[{0}])", batchLogId)))
			{
				try
				{
					return await _ftxIntraImpl.GetBatchLogInternalById(batchLogId);
				}
				catch (Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}


		public async Task SaveBatchLog (DataContracts.BatchLogDTO batchLog)
		{
			// A null batchLog is traced as null and still forwarded.
			using (new Tracer(string.Format("FtxIntraService.SaveBatchLog(batchLog[{0}])", (batchLog != null ? batchLog.Id.ToString() : null))))
			{
				try
				{
					await _ftxIntraImpl.SaveBatchLog(batchLog);
				}
				catch(Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		public async Task SaveBatchLogItem (DataContracts.BatchLogItemDTO batchLogItem)
		{
			using (new Tracer(String.Format("FtxIntraService.SaveBatchLogItem(batchLogItem[{0}])", (batchLogItem != null ? batchLogItem.Id.ToString() : null))))
			{
				try
				{
					await _ftxIntraImpl.SaveBatchLogItem(batchLogItem);
				}
				catch(Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		public async Task DeleteBatchLogItem (Guid batchLogItemId)
		{
			using (new Tracer(string.Format("FtxIntraService.DeleteBatchLogItem(batchLogItemId[{0}])", batchLogItemId)))
			{
				try
				{
					await _ftxIntraImpl.DeleteBatchLogItem(batchLogItemId);
				}
				catch (Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		/// <summary>
		/// Forwards the batch id only; this layer keeps no record of the call.
		/// </summary>
		public async Task BatchStillRunning (Guid batchId)
		{
			using (new Tracer(string.Format ("FtxIntraService.BatchStillRunning(batchId[{0}])", batchId)))
			{
				try
				{
					await _ftxIntraImpl.BatchStillRunning(batchId);
				}
				catch (Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		/// <summary>
		/// pg, buttons and semaphor are forwarded unchanged; only batchId goes into the trace.
		/// </summary>
		public async Task NeedUserInput (Guid batchId, DataContracts.MetaDataPageDTO pg, DataContracts.MetaDataButtonsDTO buttons, string semaphor)
		{
			using (new Tracer(string.Format ("FtxIntraService.NeedUserInput(batch[{0}])", batchId)))
			{
				try
				{
					await _ftxIntraImpl.NeedUserInput(batchId, pg, buttons, semaphor);
				}
				catch (Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}

		/// <summary>
		/// Closes the dialog the batch of this service waits on, as its user would close the window:
		/// the question is answered with no button pressed. A batch shows one dialog at a time.
		/// </summary>
		public void CloseDialogWindow(string dialogWindowTitle)
		{
			// dialogWindowTitle is used only in the trace text; it plays no part in choosing what
			// gets closed.
			using (new Tracer(string.Format("FtxIntraService.CloseDialogWindow(dialogWindowTitle[{0}])", dialogWindowTitle)))
			{
				try
				{
					// The batch comes from the inherited BatchLogId rather than from the caller,
					// and the call is synchronous, so the method returns as soon as CloseUserInput
					// does.
					_ftxIntraImpl.CloseUserInput(BatchLogId);
				}
				catch (Exception e)
				{
					throw StandardFaultException(e, true);
				}
			}
		}
	}
}
