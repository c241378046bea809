/*
 * Implements IEntityProvider over a single FtxDbContext. Each public method runs parameterized SQL
 * through the context's Query, Scalar and Execute helpers and maps rows to data contracts with
 * small static reader methods. Reads that return composite objects issue follow-up queries per
 * row: partners gain their protocols, and contracts gain their authentication method, proxy and
 * sessions. Writes that span several tables, for contracts and batch logs, run inside
 * InTransaction. Columns holding whole objects, such as contract metadata and user input, store
 * DataContractSerializer XML written by ToXml and read back by FromXml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Sellaza.Epayment.Common.Database;
using Sellaza.Epayment.DotNetExtensions.Interfaces;
using Sellaza.Epayment.Ftx.Data;
using Sellaza.Epayment.Ftx.Data.Entities;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.EntityContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.EntityProvider.Providers
{
    /// <summary>
    /// The entity provider over the SQLite store (<see cref="FtxDbContext" />): maps the tables of
    /// FtxSchema.sql to the data contracts and back.
    /// </summary>
    public class EntityProvider : IEntityProvider
    {
        /// <summary>
        /// Created in the constructor and shared by every method; Dispose hands its disposal on, so
        /// the provider owns it for its whole lifetime.
        /// </summary>
        private readonly FtxDbContext _ctx;

        /// <summary>Initializes a new instance of the <see cref="EntityProvider" /> class.</summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="content">The user info.</param>
        /// <param name="logger">The logger.</param>
        public EntityProvider(string connectionString, UserInfoContent content, ILogger logger)
        {
            _ctx = new FtxDbContext(connectionString, content, logger);
        }

        public void Dispose()
        {
            _ctx.Dispose();
        }

        #region Partners, protocols, authentication methods

        public List<ProtocolDTO> GetProtocols()
        {
            // Protocols come back in ascending order of their numeric type, not by name.
            return _ctx.Query("SELECT * FROM protocol ORDER BY type", r => new ProtocolDTO { Type = (ContractTypeDTO)r.Int("type"), Name = r.Text("name") });
        }

        public List<AuthenticationMethodDTO> GetAuthenticationMethods()
        {
            return _ctx.Query("SELECT * FROM authentication_method ORDER BY type", ReadAuthenticationMethod);
        }

        public List<PartnerDTO> GetPartners()
        {
            // AddProtocols runs one more query per partner, so a list of n partners costs n + 1
            // queries.
            return _ctx.Query("SELECT * FROM partner ORDER BY name", ReadPartner).Select(AddProtocols).ToList();
        }

        public PartnerDTO FindPartner(string id)
        {
            // Returns null when no partner has the id; otherwise the partner arrives with its
            // protocols filled in.
            return _ctx.Query("SELECT * FROM partner WHERE id = $id", ReadPartner, "$id", id).Select(AddProtocols).FirstOrDefault();
        }

        public PartnerProtocolRow FindPartnerProtocol(string partnerId, ContractTypeDTO type, AuthModeDTO mode)
        {
            // All three keys must match. The method returns null when the partner has no row for
            // that protocol and mode.
            return _ctx.Query("SELECT * FROM partner_protocol WHERE partner_id = $p AND protocol_type = $t AND auth_mode = $m",
                              r => new PartnerProtocolRow { Name = r.Text("name"), NeedsSecureClient = r.Flag("needs_secure_client"), NeedsLocalFtx = r.Flag("needs_local_ftx") },
                              "$p", partnerId, "$t", type, "$m", mode).FirstOrDefault();
        }

        private static AuthenticationMethodDTO ReadAuthenticationMethod(Microsoft.Data.Sqlite.SqliteDataReader r)
        {
            return new AuthenticationMethodDTO
            {
                Type = (AuthModeDTO)r.Int("type"),
                Name = r.Text("name"),
                NeedsHardwareToken = r.Flag("needs_hardware_token"),
                NeedsPersonalData = r.Flag("needs_personal_data"),
                HasKeys = r.Flag("has_keys"),
            };
        }

        private static PartnerDTO ReadPartner(Microsoft.Data.Sqlite.SqliteDataReader r)
        {
            return new PartnerDTO { Id = r.Text("id"), ClearingNumber = r.Int("clearing_number"), Bic = r.Text("bic"), Name = r.Text("name"), City = r.Text("city") };
        }

        private PartnerDTO AddProtocols(PartnerDTO partner)
        {
            // The join supplies each protocol's general name next to the partner's own name for
            // it. The sort keeps each protocol's modes together, in mode order.
            var rows = _ctx.Query("SELECT pp.protocol_type, pp.auth_mode, pp.name, p.name AS protocol_name FROM partner_protocol pp JOIN protocol p ON p.type = pp.protocol_type " +
                                  "WHERE pp.partner_id = $id ORDER BY pp.protocol_type, pp.auth_mode",
                                  r => new { Type = (ContractTypeDTO)r.Int("protocol_type"), Mode = (AuthModeDTO)r.Int("auth_mode"), Name = r.Text("name"), ProtocolName = r.Text("protocol_name") },
                                  "$id", partner.Id);
            // Produces one PartnerProtocolDTO per protocol type, mapping each auth mode to the
            // partner's name for it. For example, rows (type 1, mode 2, A) and (type 1, mode 3, B)
            // give one entry whose AuthModes is {2: A, 3: B}. A mode repeated within one type
            // makes ToDictionary throw ArgumentException.
            partner.Protocols = rows.GroupBy(row => row.Type)
                                    .Select(g => new PartnerProtocolDTO { Type = g.Key, Name = g.First().ProtocolName, AuthModes = g.ToDictionary(row => row.Mode, row => row.Name) })
                                    .ToList();
            return partner;
        }

        #endregion

        #region Proxies

        public List<ProxyDTO> GetProxies()
        {
            return _ctx.Query("SELECT * FROM proxy", ReadProxy);
        }

        public ProxyDTO FindProxy(Guid id)
        {
            return _ctx.Query("SELECT * FROM proxy WHERE id = $id", ReadProxy, "$id", id).FirstOrDefault();
        }

        public ProxyDTO FindProxyByName(string name)
        {
            return _ctx.Query("SELECT * FROM proxy WHERE name = $name", ReadProxy, "$name", name).FirstOrDefault();
        }

        public void SaveProxy(ProxyDTO proxy)
        {
            // INSERT OR REPLACE overwrites every column of an existing proxy with the same id.
            // Port is widened to long for storage, and ReadProxy casts it back to uint.
            _ctx.Execute("INSERT OR REPLACE INTO proxy (id, name, host, port, userid, password) VALUES ($id, $name, $host, $port, $user, $pwd)",
                         "$id", proxy.Id, "$name", proxy.Name, "$host", proxy.Host, "$port", (long)proxy.Port, "$user", proxy.Userid, "$pwd", proxy.Password);
        }

        public bool DeleteProxy(Guid id)
        {
            // Returns true only when a row was removed; an unknown id gives false.
            return _ctx.Execute("DELETE FROM proxy WHERE id = $id", "$id", id) > 0;
        }

        private static ProxyDTO ReadProxy(Microsoft.Data.Sqlite.SqliteDataReader r)
        {
            return new ProxyDTO { Id = r.Id("id"), Name = r.Text("name"), Host = r.Text("host"), Port = (uint)r.Int("port"), Userid = r.Text("userid"), Password = r.Text("password") };
        }

        #endregion

        #region Contracts and sessions

        public List<ContractDetailDTO> GetContracts()
        {
            // Complete adds three queries per contract, for its authentication method, its proxy
            // and its sessions.
            return _ctx.Query("SELECT * FROM contract", ReadContract).Select(Complete).ToList();
        }

        public ContractDetailDTO FindContract(Guid id)
        {
            return _ctx.Query("SELECT * FROM contract WHERE id = $id", ReadContract, "$id", id).Select(Complete).FirstOrDefault();
        }

        public ContractBaseDTO FindProtocolPart(Guid id)
        {
            // The as string cast turns any non-string result, including a NULL protocol_data
            // column, into null before parsing.
            var xml = _ctx.Scalar("SELECT protocol_data FROM contract WHERE id = $id", "$id", id) as string;
            var part = ContractBaseDTO.FromString(xml);
            // Only a non-null part gets the full contract attached, which FindContract loads with
            // its own follow-up queries.
            if (part != null)
            {
                part.Contract = FindContract(id);
            }
            return part;
        }

        public string FindContractUserId(Guid id)
        {
            // Reads the user_id column that SaveContract fills from the protocol part's UserId
            // property.
            return _ctx.Scalar("SELECT user_id FROM contract WHERE id = $id", "$id", id) as string;
        }

        public void SaveContract(ContractDetailDTO c, ContractBaseDTO protocolPart)
        {
            // All writes share one transaction, so the contract row, its protocol data and its
            // sessions change together or not at all.
            _ctx.InTransaction(() =>
            {
                // INSERT OR IGNORE makes sure the row exists without touching one that is already
                // there. The UPDATE below then sets the ordinary columns and leaves protocol_data,
                // user_id and meta_data as stored, which replacing the whole row would reset.
                _ctx.Execute("INSERT OR IGNORE INTO contract (id, type, auth_mode, init_state) VALUES ($id, $type, $mode, $init)",
                             "$id", c.Id, "$type", c.Type, "$mode", c.AuthMethod == null ? 0 : (int)c.AuthMethod.Type, "$init", c.InitState);
                // A missing AuthMethod stores mode 0, a missing HardwareToken or Proxy stores NULL
                // in its columns, and Port is widened to long.
                _ctx.Execute("UPDATE contract SET number = $number, description = $description, type = $type, auth_mode = $mode, hardware_token_type = $hwType, " +
                             "hardware_token_name = $hwName, init_state = $init, bank_id = $bankId, bank_name = $bankName, bank_ort = $bankOrt, last_connection = $lastConnection, " +
                             "last_message = $lastMessage, last_message_read = $lastRead, needs_trusted_client = $trusted, needs_local_ftx = $local, with_proxy_setup = $withProxy, " +
                             "proxy_id = $proxy, host = $host, port = $port, can_retry_init = $retry WHERE id = $id",
                             "$id", c.Id, "$number", c.Number, "$description", c.Description, "$type", c.Type, "$mode", c.AuthMethod == null ? 0 : (int)c.AuthMethod.Type,
                             "$hwType", c.HardwareToken == null ? (object)null : c.HardwareToken.Type, "$hwName", c.HardwareToken == null ? null : c.HardwareToken.Name,
                             "$init", c.InitState, "$bankId", c.BankId, "$bankName", c.BankName, "$bankOrt", c.BankOrt, "$lastConnection", c.LastConnection,
                             "$lastMessage", c.LastMessage, "$lastRead", c.LastMessageRead, "$trusted", c.NeedsTrustedClient, "$local", c.NeedsLocalFtx,
                             "$withProxy", c.WithProxySetup, "$proxy", c.Proxy == null ? (object)null : c.Proxy.Id, "$host", c.Host, "$port", (long)c.Port, "$retry", c.CanRetryInit);
                if (protocolPart != null)
                {
                    // The bank's user id of the protocol part, where it has one, is what FindContractByNo looks for.
                    var userId = protocolPart.GetType().GetProperty("UserId");
                    // When the part's type has no UserId property, user_id is written as null.
                    _ctx.Execute("UPDATE contract SET protocol_data = $data, user_id = $user WHERE id = $id",
                                 "$id", c.Id, "$data", protocolPart.ToString(), "$user", userId == null ? null : Convert.ToString(userId.GetValue(protocolPart)));
                }
                // A null Sessions list leaves the stored sessions alone. Any list, even one with
                // no entries, replaces them all.
                if (c.Sessions != null)
                {
                    DeleteSessions(c.Id);
                    foreach (var s in c.Sessions)
                    {
                        SaveSession(c.Id, s);
                    }
                }
            });
        }

        public List<MetaDataPageDTO> GetMetaData(Guid contractId)
        {
            // Missing or empty XML yields a new empty list rather than null, so callers can
            // iterate the result directly.
            return FromXml<List<MetaDataPageDTO>>(_ctx.Scalar("SELECT meta_data FROM contract WHERE id = $id", "$id", contractId) as string) ?? new List<MetaDataPageDTO>();
        }

        public void SaveMetaData(Guid contractId, List<MetaDataPageDTO> metaData)
        {
            // Replaces the whole metadata XML in one write. An unknown contract id matches no row,
            // and nothing is stored.
            _ctx.Execute("UPDATE contract SET meta_data = $data WHERE id = $id", "$id", contractId, "$data", ToXml(metaData));
        }

        public bool DeleteContract(Guid id)
        {
            // The sessions are deleted first. The result reports only whether the contract row
            // itself existed.
            DeleteSessions(id);
            return _ctx.Execute("DELETE FROM contract WHERE id = $id", "$id", id) > 0;
        }

        public List<SessionDTO> GetSessions(Guid contractId)
        {
            // Sessions come back ordered by their numeric type.
            return _ctx.Query("SELECT * FROM session WHERE contract_id = $id ORDER BY type", r => new SessionDTO
            {
                Type = (SessionTypeDTO)r.Int("type"),
                Name = r.Text("name"),
                Group = (SessionGroupDTO)r.Int("session_group"),
                IsAllowed = r.Flag("is_allowed"),
                IsActive = r.Flag("is_active"),
                SequenceNumber = r.Int("sequence_number"),
                SequenceErrorAt = r.Date("sequence_error_at"),
                ExpectedSequenceNumber = r.Int("expected_sequence_number"),
                SentSequenceNumber = r.Int("sent_sequence_number"),
            }, "$id", contractId);
        }

        public void SaveSession(Guid contractId, SessionDTO s)
        {
            // Writes every column of the session. INSERT OR REPLACE replaces any row that clashes
            // with it on the table's key.
            _ctx.Execute("INSERT OR REPLACE INTO session (contract_id, type, name, session_group, is_allowed, is_active, sequence_number, sequence_error_at, expected_sequence_number, sent_sequence_number) " +
                         "VALUES ($id, $type, $name, $group, $allowed, $active, $seq, $errorAt, $expected, $sent)",
                         "$id", contractId, "$type", s.Type, "$name", s.Name, "$group", s.Group, "$allowed", s.IsAllowed, "$active", s.IsActive,
                         "$seq", s.SequenceNumber, "$errorAt", s.SequenceErrorAt, "$expected", s.ExpectedSequenceNumber, "$sent", s.SentSequenceNumber);
        }

        public void DeleteSessions(Guid contractId)
        {
            _ctx.Execute("DELETE FROM session WHERE contract_id = $id", "$id", contractId);
        }

        private static ContractDetailDTO ReadContract(Microsoft.Data.Sqlite.SqliteDataReader r)
        {
            // Built from the row alone: AuthMethod holds only its type and Proxy only its id until
            // Complete loads them. A NULL last_connection becomes DateTime.MinValue.
            var c = new ContractDetailDTO
            {
                Id = r.Id("id"),
                Number = r.Text("number"),
                Description = r.Text("description"),
                Type = (ContractTypeDTO)r.Int("type"),
                AuthMethod = new AuthenticationMethodDTO { Type = (AuthModeDTO)r.Int("auth_mode") },
                InitState = (InitStateDTO)r.Int("init_state"),
                BankId = r.Text("bank_id"),
                BankName = r.Text("bank_name"),
                BankOrt = r.Text("bank_ort"),
                LastConnection = r.Date("last_connection") ?? DateTime.MinValue,
                LastMessage = r.Text("last_message"),
                LastMessageRead = r.Flag("last_message_read"),
                NeedsTrustedClient = r.Flag("needs_trusted_client"),
                NeedsLocalFtx = r.Flag("needs_local_ftx"),
                WithProxySetup = r.Flag("with_proxy_setup"),
                Proxy = r.Text("proxy_id") == null ? null : new ProxyDTO { Id = r.Id("proxy_id") },
                Host = r.Text("host"),
                Port = (uint)r.Int("port"),
                CanRetryInit = r.Flag("can_retry_init"),
            };
            // The hardware token is built when either of its columns is set; when both are NULL,
            // HardwareToken stays null.
            if (r.Text("hardware_token_name") != null || r.Text("hardware_token_type") != null)
            {
                c.HardwareToken = new HardwareTokenDTO { Type = (HwTokenDTO)r.Int("hardware_token_type"), Name = r.Text("hardware_token_name") };
            }
            return c;
        }

        /// <summary>Fills in the authentication method, the proxy and the sessions that the row only names.</summary>
        private ContractDetailDTO Complete(ContractDetailDTO c)
        {
            // Falls back to the bare type read from the row when authentication_method has no
            // entry for it.
            c.AuthMethod = _ctx.Query("SELECT * FROM authentication_method WHERE type = $t", ReadAuthenticationMethod, "$t", c.AuthMethod.Type).FirstOrDefault() ?? c.AuthMethod;
            // When the proxy row is gone, FindProxy gives null, so the contract ends up with no
            // proxy.
            c.Proxy = c.Proxy == null ? null : FindProxy(c.Proxy.Id);
            c.Sessions = GetSessions(c.Id);
            return c;
        }

        #endregion

        #region Files and attachments

        public FileRow FindFile(Guid id)
        {
            // The NULL tag column lets ReadFile read the same column set as GetAttachedFiles,
            // whose rows carry the attachment's tag.
            return _ctx.Query("SELECT *, NULL AS tag FROM file WHERE id = $id", ReadFile, "$id", id).FirstOrDefault();
        }

        public List<FileRow> GetFiles()
        {
            return _ctx.Query("SELECT *, NULL AS tag FROM file ORDER BY created_at", ReadFile);
        }

        public void SaveFile(FileRow f)
        {
            // Identity and source metadata come from Info, while contract, parent, Secure and
            // CreatedAt are taken from the row object itself.
            var i = f.Info;
            _ctx.Execute("INSERT OR REPLACE INTO file (id, contract_id, parent_id, original_name, original_path, original_short_name, original_short_path, format, " +
                         "original_last_modified, original_file_size, check_sum, is_locked, secure, ftx_filename, created_at) " +
                         "VALUES ($id, $contract, $parent, $name, $path, $shortName, $shortPath, $format, $modified, $size, $sum, $locked, $secure, $ftxName, $created)",
                         "$id", i.Id, "$contract", f.ContractId, "$parent", f.ParentId, "$name", i.OriginalName, "$path", i.OriginalPath, "$shortName", i.OriginalShortName,
                         "$shortPath", i.OriginalShortPath, "$format", i.Format, "$modified", i.OriginalLastModified, "$size", i.OriginalFileSize, "$sum", i.CheckSum,
                         "$locked", i.IsLocked, "$secure", f.Secure, "$ftxName", i.FtxFilename, "$created", f.CreatedAt);
        }

        public bool DeleteFile(Guid id)
        {
            // Attachments that point at the file are deleted first, so none is left referring to a
            // missing file. The result reports only whether the file row existed.
            _ctx.Execute("DELETE FROM attachment WHERE file_id = $id", "$id", id);
            return _ctx.Execute("DELETE FROM file WHERE id = $id", "$id", id) > 0;
        }

        public void Attach(Guid parent, Guid fileId, string tag)
        {
            _ctx.Execute("INSERT OR REPLACE INTO attachment (parent_id, file_id, tag) VALUES ($parent, $file, $tag)", "$parent", parent, "$file", fileId, "$tag", tag);
        }

        public bool Detach(Guid parent, Guid fileId)
        {
            // Returns true only when that exact parent and file pair was attached.
            return _ctx.Execute("DELETE FROM attachment WHERE parent_id = $parent AND file_id = $file", "$parent", parent, "$file", fileId) > 0;
        }

        public List<FileRow> GetAttachedFiles(Guid parent, string tag)
        {
            // A null tag matches every attachment of the parent; a given tag matches only
            // attachments carrying that tag. Each returned FileRow carries its attachment's tag,
            // and rows are ordered by the file's creation time.
            return _ctx.Query("SELECT f.*, a.tag FROM attachment a JOIN file f ON f.id = a.file_id WHERE a.parent_id = $parent AND ($tag IS NULL OR a.tag = $tag) ORDER BY f.created_at",
                              ReadFile, "$parent", parent, "$tag", tag);
        }

        public List<Guid> GetAttachedFileIds()
        {
            // DISTINCT lists a file only once, even when several parents attach it.
            return _ctx.Query("SELECT DISTINCT file_id FROM attachment", r => r.Id("file_id"));
        }

        private static FileRow ReadFile(Microsoft.Data.Sqlite.SqliteDataReader r)
        {
            // A NULL created_at makes .Value throw InvalidOperationException, and a NULL
            // original_last_modified reads as DateTime.MinValue.
            return new FileRow
            {
                Info = new FileInfoInternalDTO
                {
                    Id = r.Id("id"),
                    OriginalName = r.Text("original_name"),
                    OriginalPath = r.Text("original_path"),
                    OriginalShortName = r.Text("original_short_name"),
                    OriginalShortPath = r.Text("original_short_path"),
                    Format = r.Text("format"),
                    OriginalLastModified = r.Date("original_last_modified") ?? DateTime.MinValue,
                    OriginalFileSize = r.Int("original_file_size"),
                    CheckSum = r.Text("check_sum"),
                    IsLocked = r.Flag("is_locked"),
                },
                ContractId = r.Id("contract_id"),
                ParentId = r.Id("parent_id"),
                Secure = r.Flag("secure"),
                CreatedAt = r.Date("created_at").Value,
                Tag = r.Text("tag"),
            };
        }

        #endregion

        #region Batch logs, items, user input

        public List<BatchLog> GetBatchLogs()
        {
            // No condition is passed, so every batch log comes back, oldest first.
            return BatchLog.Select(_ctx, string.Empty);
        }

        public BatchLog FindBatchLog(Guid id)
        {
            return BatchLog.Find(_ctx, id);
        }

        public void SaveBatchLog(BatchLog batchLog)
        {
            batchLog.Save(_ctx);
        }

        public void DeleteBatchLog(Guid id)
        {
            // User input and items are deleted before the batch log itself, all in one
            // transaction, so a failure leaves all three tables unchanged.
            _ctx.InTransaction(() =>
            {
                DeleteUserInput(id);
                _ctx.Execute("DELETE FROM batch_log_item WHERE batch_log_id = $id", "$id", id);
                _ctx.Execute("DELETE FROM batch_log WHERE id = $id", "$id", id);
            });
        }

        public List<BatchLogItemDTO> GetBatchLogItems(Guid batchLogId)
        {
            // Guid.Empty binds as NULL, which makes $id IS NULL true, so every item of every batch
            // log comes back. Any other id limits the list to that batch log. Items are sorted by
            // creation time, then by sequence.
            return _ctx.Query("SELECT * FROM batch_log_item WHERE $id IS NULL OR batch_log_id = $id ORDER BY created_at, sequence", ReadItem,
                              "$id", batchLogId == Guid.Empty ? (object)null : batchLogId);
        }

        public BatchLogItemDTO FindBatchLogItem(Guid id)
        {
            return _ctx.Query("SELECT * FROM batch_log_item WHERE id = $id", ReadItem, "$id", id).FirstOrDefault();
        }

        public void SaveBatchLogItem(BatchLogItemDTO i)
        {
            // FileIds is stored as one comma-joined text: two ids become id1,id2, and ReadItem
            // splits them back. A null list stores NULL.
            _ctx.Execute("INSERT OR REPLACE INTO batch_log_item (id, batch_log_id, created_at, modified_at, started_at, finished_at, sequence, type, state, transfer_id, detail_info, parameter, file_ids) " +
                         "VALUES ($id, $batch, $created, $modified, $started, $finished, $seq, $type, $state, $transfer, $detail, $parameter, $files)",
                         "$id", i.Id, "$batch", i.BatchLogId, "$created", i.CreatedAt, "$modified", i.ModifiedAt, "$started", i.StartedAt, "$finished", i.FinishedAt,
                         "$seq", i.Sequence, "$type", i.Type, "$state", i.State, "$transfer", i.TransferId, "$detail", i.DetailInfo, "$parameter", i.Parameter,
                         "$files", i.FileIds == null ? null : string.Join(",", i.FileIds));
        }

        public bool DeleteBatchLogItem(Guid id)
        {
            return _ctx.Execute("DELETE FROM batch_log_item WHERE id = $id", "$id", id) > 0;
        }

        private static BatchLogItemDTO ReadItem(Microsoft.Data.Sqlite.SqliteDataReader r)
        {
            // RemoveEmptyEntries drops empty pieces between commas. Guid.Parse throws
            // FormatException on any piece that is not a Guid, so one bad entry fails the whole
            // read.
            var files = r.Text("file_ids");
            return new BatchLogItemDTO
            {
                Id = r.Id("id"),
                BatchLogId = r.Id("batch_log_id"),
                CreatedAt = r.Date("created_at").Value,
                ModifiedAt = r.Date("modified_at").Value,
                StartedAt = r.Date("started_at"),
                FinishedAt = r.Date("finished_at"),
                Sequence = r.Int("sequence"),
                Type = (SessionTypeDTO)r.Int("type"),
                State = (ItemExecStateDTO)r.Int("state"),
                TransferId = r.Text("transfer_id"),
                DetailInfo = r.Text("detail_info"),
                Parameter = r.Text("parameter"),
                FileIds = files == null ? null : files.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToList(),
            };
        }

        public UserInputRow FindUserInput(Guid batchLogId)
        {
            // Reads the first user_input row of the batch log, or returns null when there is none.
            // The request and answer XML are deserialized, and a missing answer stays null.
            return _ctx.Query("SELECT * FROM user_input WHERE batch_log_id = $id", r => new UserInputRow
            {
                BatchLogId = r.Id("batch_log_id"),
                Request = FromXml<MetaXchangeDTO>(r.Text("request")),
                Answer = FromXml<MetaXchangeDTO>(r.Text("answer")),
            }, "$id", batchLogId).FirstOrDefault();
        }

        public void SaveUserInput(UserInputRow u)
        {
            // Request must be set, because its Id, ContractId and Semaphore fill their own columns
            // besides its XML. A null Answer stores NULL.
            _ctx.Execute("INSERT OR REPLACE INTO user_input (batch_log_id, id, contract_id, semaphore, request, answer) VALUES ($batch, $id, $contract, $semaphore, $request, $answer)",
                         "$batch", u.BatchLogId, "$id", u.Request.Id, "$contract", u.Request.ContractId, "$semaphore", u.Request.Semaphore,
                         "$request", ToXml(u.Request), "$answer", u.Answer == null ? null : ToXml(u.Answer));
        }

        public void DeleteUserInput(Guid batchLogId)
        {
            _ctx.Execute("DELETE FROM user_input WHERE batch_log_id = $id", "$id", batchLogId);
        }

        #endregion

        private static string ToXml<T>(T value)
        {
            // The inner using disposes the XmlWriter, which flushes its buffered output into text
            // before ToString reads it. Reading inside that block could return incomplete XML.
            using (var text = new StringWriter())
            {
                using (var writer = XmlWriter.Create(text))
                {
                    // Serializes against the declared type T, so FromXml must be called with the
                    // same T to read the text back.
                    new DataContractSerializer(typeof(T)).WriteObject(writer, value);
                }
                return text.ToString();
            }
        }

        private static T FromXml<T>(string xml) where T : class
        {
            // Null or empty text yields null. GetMetaData turns that null into an empty list, and
            // FindUserInput keeps it for a missing answer.
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
            }
        }
    }
}
