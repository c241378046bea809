/*
 * Carries out the base service operations through entity providers from the factory; Read and
 * Write open a fresh provider for each call and dispose it after. Lookups come in three shapes.
 * Find returns null, Get wraps Find with Must and throws KeyNotFoundException, and Exists compares
 * Find with null. A stored file is a registration row plus a disk file named by its FtxFilename in
 * FileFolder. An upload saves the row first, writes the bytes, then Refresh records size, checksum
 * and time. Reorganize drops files that no attachment or batch log item holds, and protected
 * helpers serve derived classes with paging, batch log conversion and state callbacks.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.Data.Entities;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.EntityContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.Service.ProcessLogic;

namespace Sellaza.Epayment.Ftx.Implementation.ProcessLogic
{
    /// <summary>
    /// The business layer behind FtxBaseService: partners, proxies, contracts, sessions and the
    /// file store. Get* throws for an unknown id, Find* answers null, Exists* answers whether it
    /// is there. Files live in the folder that the FtxFileFolder setting names.
    /// </summary>
    public class FtxBaseImpl
    {
        /// <summary>
        /// Supplies the entity providers and the callback service provider; every operation shares
        /// it.
        /// </summary>
        protected readonly IFtzalviRiaFactory Factory;

        public FtxBaseImpl(IFtzalviRiaFactory factory)
        {
            Factory = factory;
        }

        #region Partners

        public async Task<PartnerDTO> GetPartner(string id)
        {
            return Must(await FindPartner(id), "partner", id);
        }

        public async Task<PartnerDTO> FindPartner(string id)
        {
            return Read(ep => ep.FindPartner(id));
        }

        /// <summary>
        /// Throws KeyNotFoundException when the partner does not offer this type with this mode.
        /// </summary>
        public async Task<bool> NeedsSecureClient(string partnerId, ContractTypeDTO type, AuthModeDTO auth)
        {
            return GetPartnerProtocol(partnerId, type, auth).NeedsSecureClient;
        }

        public async Task<bool> NeedsLocalFtx(string partnerId, ContractTypeDTO type, AuthModeDTO auth)
        {
            return GetPartnerProtocol(partnerId, type, auth).NeedsLocalFtx;
        }

        protected PartnerProtocolRow GetPartnerProtocol(string partnerId, ContractTypeDTO type, AuthModeDTO auth)
        {
            var row = Read(ep => ep.FindPartnerProtocol(partnerId, type, auth));
            if (row == null)
            {
                throw new KeyNotFoundException(string.Format("The partner {0} does not offer {1} with {2}.", partnerId, type, auth));
            }
            return row;
        }

        #endregion

        #region Proxies

        public async Task<ProxyDTO> GetProxyById(Guid proxyId)
        {
            return Must(await FindProxyById(proxyId), "proxy", proxyId);
        }

        public async Task<ProxyDTO> FindProxyById(Guid proxyId)
        {
            return Read(ep => ep.FindProxy(proxyId));
        }

        public async Task<bool> ExistsProxyWithId(Guid proxyId)
        {
            return await FindProxyById(proxyId) != null;
        }

        public async Task<ProxyDTO> GetProxyByName(string name)
        {
            return Must(await FindProxyByName(name), "proxy", name);
        }

        public async Task<ProxyDTO> FindProxyByName(string name)
        {
            return Read(ep => ep.FindProxyByName(name));
        }

        #endregion

        #region Contracts and sessions

        public async Task<ContractDetailDTO> GetContractById(Guid contractId)
        {
            return Must(await FindContractById(contractId), "contract", contractId);
        }

        public async Task<ContractDetailDTO> FindContractById(Guid contractId)
        {
            return Read(ep => ep.FindContract(contractId));
        }

        public async Task<bool> ExistsContractWithId(Guid contractId)
        {
            return await FindContractById(contractId) != null;
        }

        /// <summary>The contract with the number; a given BIC must be its bank's, a given user id the bank user of its protocol part.</summary>
        public async Task<ContractDetailDTO> FindContractByNo(string contractNo, string userId, string bic)
        {
            // Loads all contracts and filters them in memory. An empty or null BIC or user id
            // skips that check, and a contract whose bank is unknown never matches a given BIC.
            // The first match in provider order is returned.
            return Read(ep => ep.GetContracts().FirstOrDefault(c => c.Number == contractNo
                && (string.IsNullOrEmpty(bic) || (ep.FindPartner(c.BankId) != null && ep.FindPartner(c.BankId).Bic == bic))
                && (string.IsNullOrEmpty(userId) || ep.FindContractUserId(c.Id) == userId)));
        }

        public async Task<ListResult<MetaDataPageDTO>> GetMetaData(Guid contractId)
        {
            // Called only for its throw: an unknown contract id fails instead of yielding an empty
            // list.
            await GetContractById(contractId);
            return List(Read(ep => ep.GetMetaData(contractId)));
        }

        /// <summary>The catalogue: one session for each session type, with its group.</summary>
        public async Task<ListResult<SessionDTO>> GetSessions()
        {
            // Built from the enum, not the store, so every session type appears exactly once,
            // allowed and named after its enum member.
            return List(Enum.GetValues(typeof(SessionTypeDTO)).Cast<SessionTypeDTO>()
                            .Select(t => new SessionDTO { Type = t, Name = t.ToString(), Group = GroupOf(t), IsAllowed = true }));
        }

        public async Task<ListResult<SessionDTO>> GetSessionsByContract(Guid contractId)
        {
            // The same existence check as in GetMetaData.
            await GetContractById(contractId);
            return List(Read(ep => ep.GetSessions(contractId)));
        }

        /// <summary>The group a session type belongs to, as its name tells.</summary>
        protected static SessionGroupDTO GroupOf(SessionTypeDTO t)
        {
            var name = t.ToString();
            // Explicitly listed types are settled first; the rest are grouped by name prefix
            // below.
            switch (t)
            {
                case SessionTypeDTO.OutDdPf:
                case SessionTypeDTO.OutLsv:
                case SessionTypeDTO.OutDdPfTest:
                    return SessionGroupDTO.OutDebitDirect;
                case SessionTypeDTO.OutFrei:
                case SessionTypeDTO.OutBill:
                    return SessionGroupDTO.OutOther;
                case SessionTypeDTO.InMt940:
                case SessionTypeDTO.InMt942Intra:
                case SessionTypeDTO.InMt942Vm:
                case SessionTypeDTO.InKtoXml:
                case SessionTypeDTO.InMtXxx:
                case SessionTypeDTO.InMt940Multi:
                case SessionTypeDTO.InMt942Multi:
                case SessionTypeDTO.InC052:
                case SessionTypeDTO.InC053:
                    return SessionGroupDTO.InAccountData;
                case SessionTypeDTO.InEsr:
                case SessionTypeDTO.InDdPf:
                case SessionTypeDTO.InEuroEsr:
                case SessionTypeDTO.InEuroEsr2:
                case SessionTypeDTO.InIpi:
                case SessionTypeDTO.InLsvXml:
                case SessionTypeDTO.InIpILsvXml:
                case SessionTypeDTO.InC054:
                case SessionTypeDTO.InLsvPlusEsr:
                    return SessionGroupDTO.InCollectionData;
                case SessionTypeDTO.InEDoc:
                case SessionTypeDTO.InXmlDoc:
                case SessionTypeDTO.InDocOv:
                case SessionTypeDTO.InEInv:
                case SessionTypeDTO.InBankdocCat:
                case SessionTypeDTO.InBill:
                    return SessionGroupDTO.InEDoc;
                case SessionTypeDTO.InExch:
                    return SessionGroupDTO.InExchangeRates;
                case SessionTypeDTO.InMt300:
                case SessionTypeDTO.InMt320:
                case SessionTypeDTO.InMt330:
                case SessionTypeDTO.InMt350:
                    return SessionGroupDTO.InMT3xx;
                case SessionTypeDTO.InMt900:
                case SessionTypeDTO.InMt910:
                    return SessionGroupDTO.InMT900910;
                case SessionTypeDTO.InDtaPtk:
                case SessionTypeDTO.InProtMulti:
                case SessionTypeDTO.InP002:
                case SessionTypeDTO.InAck:
                    return SessionGroupDTO.InProtocol;
            }
            // Any type whose name begins with InMt5 and is not listed above falls into InMT5xx.
            if (name.StartsWith("InMt5"))
            {
                return SessionGroupDTO.InMT5xx;
            }
            // Remaining names starting with Out give OutPayment, those starting with In give
            // InOther, and anything else gives Other. InMt5 is tested first because it also starts
            // with In.
            return name.StartsWith("Out") ? SessionGroupDTO.OutPayment : name.StartsWith("In") ? SessionGroupDTO.InOther : SessionGroupDTO.Other;
        }

        #endregion

        #region Files

        public async Task<Guid> StartUploadFile(Guid contractId, Guid parentId, string origName, string origPath, string origNameShort, string origPathShort, string format, bool secure, byte[] data, int dataLen)
        {
            // The row is saved, and attached to parentId when one is given, before any bytes are
            // on disk.
            var file = NewFile(contractId, parentId, origName, origPath, origNameShort, origPathShort, format, secure);
            using (var stream = File.Create(FilePath(file)))
            {
                // File.Create truncates the file. Null data writes nothing and leaves an empty
                // file. dataLen says how many leading bytes of data count, so the buffer may be
                // larger than the chunk.
                stream.Write(data ?? new byte[0], 0, data == null ? 0 : dataLen);
            }
            // Recomputes size, SHA-256 and write time from the whole file and saves the row.
            Refresh(file);
            return file.Info.Id;
        }

        public async Task ContinueUploadFile(Guid fileId, byte[] data, int dataLen)
        {
            var file = GetFile(fileId);
            // FileMode.Append adds the chunk at the end and creates the file if it is missing.
            using (var stream = new FileStream(FilePath(file), FileMode.Append))
            {
                stream.Write(data, 0, dataLen);
            }
            // Every chunk rehashes the whole file, so the stored checksum covers all bytes written
            // so far.
            Refresh(file);
        }

        /// <summary>Up to take bytes from start on; fewer at the end of the file.</summary>
        public async Task<byte[]> DownloadFile(Guid fileId, int start, int take)
        {
            using (var stream = File.OpenRead(FilePath(GetFile(fileId))))
            {
                // A start beyond the end is clamped to the length, which yields an empty result.
                stream.Position = Math.Min(start, stream.Length);
                // Example: length 100, start 90, take 20 gives a buffer of min(20, 10) = 10 bytes.
                // A negative take gives an empty buffer.
                var buffer = new byte[Math.Max(0, Math.Min(take, stream.Length - stream.Position))];
                var read = 0;
                // Stream.Read may return fewer bytes than asked for, so it loops until the buffer
                // is full.
                while (read < buffer.Length)
                {
                    read += stream.Read(buffer, read, buffer.Length - read);
                }
                return buffer;
            }
        }

        public async Task DeleteFile(Guid fileId)
        {
            var file = GetFile(fileId);
            // The registration is removed first and the disk file afterwards; File.Delete does
            // nothing for a file that is already gone.
            Write(ep => ep.DeleteFile(fileId));
            File.Delete(FilePath(file));
        }

        public async Task<FileInfoDTO> GetFileInfo(Guid fileId)
        {
            // Returns a fresh FileInfoDTO filled by CopyTo, not the row's own info object.
            return Public(GetFile(fileId).Info);
        }

        public async Task<FileInfoDTO> FindFileInfo(Guid fileId)
        {
            var file = Read(ep => ep.FindFile(fileId));
            return file == null ? null : Public(file.Info);
        }

        public async Task AttachFile(Guid parent, Guid fileId, string tag)
        {
            // Throws for an unknown file before any attachment is written.
            GetFile(fileId);
            Write(ep => ep.Attach(parent, fileId, tag));
        }

        public async Task DetachFile(Guid parent, Guid fileId)
        {
            // No existence check here; the pair goes straight to the provider.
            Write(ep => ep.Detach(parent, fileId));
        }

        public async Task<ListResult<FileInfoDTO>> GetAttachedFiles(Guid parent)
        {
            return List(Read(ep => ep.GetAttachedFiles(parent, null)).Select(f => Public(f.Info)));
        }

        public async Task<ListResult<FileInfoDTO>> GetAttachedFilesByTag(Guid parent, string tag)
        {
            // A null tag becomes the empty string, while GetAttachedFiles passes null, so the two
            // queries reach the provider with different tag values.
            return List(Read(ep => ep.GetAttachedFiles(parent, tag ?? string.Empty)).Select(f => Public(f.Info)));
        }

        public async Task AttachFiles(Guid parent, IEnumerable<Guid> fileIds, string tag)
        {
            // Files are attached one at a time. An unknown id throws and leaves the earlier files
            // attached.
            foreach (var fileId in fileIds)
            {
                await AttachFile(parent, fileId, tag);
            }
        }

        /// <summary>
        /// Deletes the files registered before dueDate that nothing holds (no attachment, no batch
        /// log item); with deleteOrphanFiles also the files in the folder that no registration names.
        /// </summary>
        public async Task Reorganize(DateTime dueDate, bool deleteOrphanFiles)
        {
            using (var ep = Factory.GetEntityProvider())
            {
                // Guid.Empty is passed as the batch log id. Files named by the items returned,
                // together with all attached files, count as held.
                var held = new HashSet<Guid>(ep.GetBatchLogItems(Guid.Empty).Where(i => i.FileIds != null).SelectMany(i => i.FileIds));
                held.UnionWith(ep.GetAttachedFileIds());
                var files = ep.GetFiles();
                // Only files created strictly before dueDate and not held are removed, the row
                // first and then the disk file.
                foreach (var file in files.Where(f => f.CreatedAt < dueDate && !held.Contains(f.Info.Id)))
                {
                    ep.DeleteFile(file.Info.Id);
                    File.Delete(FilePath(file));
                }
                if (deleteOrphanFiles && Directory.Exists(FileFolder))
                {
                    // The names come from the list read before deleting, so registrations deleted
                    // above still count as named here.
                    var named = new HashSet<string>(files.Select(f => f.Info.FtxFilename));
                    // Every file directly in the folder whose name matches no registration's
                    // FtxFilename is deleted; subfolders are not searched.
                    foreach (var path in Directory.GetFiles(FileFolder).Where(p => !named.Contains(Path.GetFileName(p))))
                    {
                        File.Delete(path);
                    }
                }
            }
        }

        /// <summary>Gets the folder that holds the files (setting FtxFileFolder).</summary>
        protected static string FileFolder
        {
            get
            {
                // Read on every access. A missing or blank setting gives FtxFiles, made absolute
                // against the process's current directory.
                var folder = ConfigurationManager.AppSettings["FtxFileFolder"];
                return Path.GetFullPath(string.IsNullOrWhiteSpace(folder) ? "FtxFiles" : folder);
            }
        }

        protected static string FilePath(FileRow file)
        {
            return Path.Combine(FileFolder, file.Info.FtxFilename);
        }

        protected FileRow GetFile(Guid fileId)
        {
            return Must(Read(ep => ep.FindFile(fileId)), "file", fileId);
        }

        /// <summary>Registers a new file (attached to the parent, when there is one); the folder is created, the file not.</summary>
        protected FileRow NewFile(Guid contractId, Guid parentId, string origName, string origPath, string origNameShort, string origPathShort, string format, bool secure)
        {
            var id = Guid.NewGuid();
            // Both times are local. Refresh later replaces OriginalLastModified with the disk
            // file's write time.
            var file = new FileRow
            {
                Info = new FileInfoInternalDTO
                {
                    Id = id,
                    OriginalName = origName,
                    OriginalPath = origPath,
                    OriginalShortName = origNameShort,
                    OriginalShortPath = origPathShort,
                    Format = format,
                    OriginalLastModified = DateTime.Now,
                },
                ContractId = contractId,
                ParentId = parentId,
                Secure = secure,
                CreatedAt = DateTime.Now,
            };
            // Makes sure the folder exists so the caller's File.Create can succeed.
            Directory.CreateDirectory(FileFolder);
            Write(ep =>
            {
                ep.SaveFile(file);
                // Guid.Empty means no parent. Otherwise the new file is attached with a null tag
                // in the same provider that saved it.
                if (parentId != Guid.Empty)
                {
                    ep.Attach(parentId, id, null);
                }
            });
            return file;
        }

        /// <summary>Takes size, check sum and time of the file on disk into its registration.</summary>
        protected void Refresh(FileRow file)
        {
            var path = FilePath(file);
            // If the disk file is missing, the row is still saved with its earlier values.
            if (File.Exists(path))
            {
                using (var sha = SHA256.Create())
                using (var stream = File.OpenRead(path))
                {
                    // SHA-256 as hex with the dashes removed: 64 uppercase characters.
                    file.Info.CheckSum = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
                    file.Info.OriginalFileSize = (int)stream.Length;
                }
                file.Info.OriginalLastModified = File.GetLastWriteTime(path);
            }
            Write(ep => ep.SaveFile(file));
        }

        protected static FileInfoDTO Public(FileInfoDTO info)
        {
            var dto = new FileInfoDTO();
            // The copy means callers never hold the row's own info object.
            info.CopyTo(dto);
            return dto;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The provider is disposed when read returns, so the result must not need the provider
        /// afterwards.
        /// </summary>
        protected T Read<T>(Func<IEntityProvider, T> read)
        {
            using (var ep = Factory.GetEntityProvider())
            {
                return read(ep);
            }
        }

        protected void Write(Action<IEntityProvider> write)
        {
            using (var ep = Factory.GetEntityProvider())
            {
                write(ep);
            }
        }

        /// <summary>
        /// Turns a null lookup into KeyNotFoundException, for example "The proxy &lt;id&gt; does
        /// not exist."
        /// </summary>
        protected static T Must<T>(T value, string what, object id) where T : class
        {
            if (value == null)
            {
                throw new KeyNotFoundException(string.Format("The {0} {1} does not exist.", what, id));
            }
            return value;
        }

        protected static ListResult<T> List<T>(IEnumerable<T> items)
        {
            // Materialises the sequence into the result's list.
            return new ListResult<T> { List = items.ToList() };
        }

        /// <summary>
        /// Sorts by the property that sort names ("Name", "Name desc"; none keeps the order), skips
        /// skip entries and takes take of them (all when take is 0 or less).
        /// </summary>
        protected static ListResult<T> Page<T>(IEnumerable<T> items, string sort, int skip, int take)
        {
            if (!string.IsNullOrWhiteSpace(sort))
            {
                // Splits on spaces, so "Name desc" gives Name and desc. A second word other than
                // desc sorts ascending, and further words are ignored.
                var parts = sort.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The property is matched by name, ignoring case.
                var property = typeof(T).GetProperties().FirstOrDefault(p => string.Equals(p.Name, parts[0], StringComparison.OrdinalIgnoreCase));
                if (property == null)
                {
                    throw new ArgumentException(string.Format("{0} cannot be sorted by {1}.", typeof(T).Name, parts[0]), "sort");
                }
                var descending = parts.Length > 1 && parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                items = descending ? items.OrderByDescending(i => property.GetValue(i)) : items.OrderBy(i => property.GetValue(i));
            }
            // A negative skip counts as 0. Example: with 10 items, skip 3 and take 5 give items 4
            // to 8, while take 0 gives items 4 to 10.
            items = items.Skip(Math.Max(0, skip));
            return List(take > 0 ? items.Take(take) : items);
        }

        /// <summary>The public batch log, with the times that BatchLogDTO.CopyTo leaves out.</summary>
        protected static BatchLogDTO Public(BatchLog batchLog)
        {
            var dto = new BatchLogDTO();
            // CopyTo fills the other fields, and the two times are set after it.
            batchLog.ToDTO().CopyTo(dto);
            dto.CreatedAt = batchLog.CreatedAt;
            dto.ModifiedAt = batchLog.ModifiedAt;
            return dto;
        }

        /// <summary>Tells the batch's caller (its callback URL) the batch's state; a callback that fails is logged and does not fail the batch.</summary>
        protected async Task NotifyStateChanged(Guid batchLogId)
        {
            BatchLog batchLog = null;
            List<BatchLogItemDTO> items = null;
            // The provider is disposed before the callback, so it is not held open across the
            // remote call.
            using (var ep = Factory.GetEntityProvider())
            {
                batchLog = ep.FindBatchLog(batchLogId);
                items = ep.GetBatchLogItems(batchLogId);
            }
            var batch = Public(batchLog);
            try
            {
                // The batch's LoginToken is sent along with the state and its items.
                await Factory.FtxCallbackSvcProvider.BatchLogStateChanged(batch, items, batchLog.LoginToken);
            }
            catch (Exception ex)
            {
                // Any exception from the callback ends here; it is traced and not rethrown.
                using (var tracer = new Tracer("FtxBaseImpl.NotifyStateChanged"))
                {
                    tracer.Exception(ex);
                }
            }
        }

        #endregion
    }
}
