using System;
using System.Collections.Generic;
using Sellaza.Epayment.Ftx.Data.Entities;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.EntityContracts
{
    /// <summary>
    /// Reads and writes the FTX store in terms of the data contracts. Find* answers null when
    /// nothing matches; the rules (what is an error, what a caller may see) are the business
    /// layer's.
    /// </summary>
    public interface IEntityProvider : IDisposable
    {
        List<ProtocolDTO> GetProtocols();

        List<AuthenticationMethodDTO> GetAuthenticationMethods();

        List<PartnerDTO> GetPartners();

        PartnerDTO FindPartner(string id);

        /// <summary>The partner's row for the protocol and mode, or null when the partner does not offer it.</summary>
        PartnerProtocolRow FindPartnerProtocol(string partnerId, ContractTypeDTO type, AuthModeDTO mode);

        List<ProxyDTO> GetProxies();

        ProxyDTO FindProxy(Guid id);

        ProxyDTO FindProxyByName(string name);

        void SaveProxy(ProxyDTO proxy);

        bool DeleteProxy(Guid id);

        List<ContractDetailDTO> GetContracts();

        ContractDetailDTO FindContract(Guid id);

        /// <summary>The contract's protocol-specific part with its Contract set, or null when none is stored.</summary>
        ContractBaseDTO FindProtocolPart(Guid id);

        string FindContractUserId(Guid id);

        /// <summary>Inserts or updates the contract and its sessions; a given protocol part is stored too.</summary>
        void SaveContract(ContractDetailDTO contract, ContractBaseDTO protocolPart);

        List<MetaDataPageDTO> GetMetaData(Guid contractId);

        void SaveMetaData(Guid contractId, List<MetaDataPageDTO> metaData);

        bool DeleteContract(Guid id);

        List<SessionDTO> GetSessions(Guid contractId);

        void SaveSession(Guid contractId, SessionDTO session);

        void DeleteSessions(Guid contractId);

        FileRow FindFile(Guid id);

        List<FileRow> GetFiles();

        void SaveFile(FileRow file);

        bool DeleteFile(Guid id);

        void Attach(Guid parent, Guid fileId, string tag);

        bool Detach(Guid parent, Guid fileId);

        /// <summary>The files attached to the parent; a null tag takes every tag.</summary>
        List<FileRow> GetAttachedFiles(Guid parent, string tag);

        List<Guid> GetAttachedFileIds();

        List<BatchLog> GetBatchLogs();

        BatchLog FindBatchLog(Guid id);

        void SaveBatchLog(BatchLog batchLog);

        void DeleteBatchLog(Guid id);

        /// <summary>The items of the batch log, or all items when batchLogId is Guid.Empty, in sequence order.</summary>
        List<BatchLogItemDTO> GetBatchLogItems(Guid batchLogId);

        BatchLogItemDTO FindBatchLogItem(Guid id);

        void SaveBatchLogItem(BatchLogItemDTO item);

        bool DeleteBatchLogItem(Guid id);

        UserInputRow FindUserInput(Guid batchLogId);

        void SaveUserInput(UserInputRow userInput);

        void DeleteUserInput(Guid batchLogId);
    }
}
