using System;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.Data.Entities
{
    /// <summary>A row of partner_protocol: what a partner's protocol and mode ask of the client.</summary>
    public class PartnerProtocolRow
    {
        public string Name { get; set; }

        public bool NeedsSecureClient { get; set; }

        public bool NeedsLocalFtx { get; set; }
    }

    /// <summary>A row of file: the file's information and what only the store keeps.</summary>
    public class FileRow
    {
        public FileInfoInternalDTO Info { get; set; }

        public Guid ContractId { get; set; }

        public Guid ParentId { get; set; }

        public bool Secure { get; set; }

        public DateTime CreatedAt { get; set; }

        public string Tag { get; set; }
    }

    /// <summary>A row of user_input: the question a batch waits on and, once given, the answer.</summary>
    public class UserInputRow
    {
        public Guid BatchLogId { get; set; }

        public MetaXchangeDTO Request { get; set; }

        public MetaXchangeDTO Answer { get; set; }
    }
}
