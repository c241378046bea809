namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System;
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// DataLink connection contract implementation
    /// </summary>
    [DataContract]
    public class DataLinkContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// Gets or sets a certificate file identifier
        /// </summary>
        [DataMember]
        public Guid CertificateFileId { get; set; }

        /// <summary>
        /// Gets or sets a password used to decrypt certificate
        /// </summary>
        [DataMember]
        public string CertificatePass { get; set; }

        /// <summary>
        /// Gets or sets a user ID (computer name)
        /// </summary>
        [DataMember]
        public string UserId { get; set; }

        /// <summary>
        /// Initializes a new instance of the DataLinkContractDTO class.
        /// </summary>
        public DataLinkContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DataLinkContractDTO class.
        /// </summary>
        /// <param name="c">
        /// Service contract reference
        /// </param>
        public DataLinkContractDTO(ContractDetailDTO c)
            : base(c)
        {
        }

        /// <summary>
        /// Gets a unique number of the contract in contract details if any
        /// </summary>
        /// <returns>
        /// Unique number to identify customer
        /// </returns>
        public override string GetUniqueNumber()
        {
            // The unique number comes from UserId alone, not from Contract, so it works even when
            // Contract is null and returns null when UserId is unset.
            return this.UserId;
        }

        /// <summary>
        /// Hairy implementation of visitor pattern
        /// </summary>
        /// <typeparam name="T">
        /// One of IBankService, ICorporateService, IIndividualService
        /// </typeparam>
        /// <param name="v">
        /// Bank service or WS proxy
        /// </param>
        /// <returns>
        /// --
        /// </returns>
        public override T Accept<T>(IContractVisitor<T> v)
        {
            // A null visitor yields default(T); otherwise dispatches to the DataLink handler.
            return v == null ? default(T) : v.HandleDataLink(this);
        }
    }
}
