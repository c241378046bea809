namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System;
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// eBanking soft certificate based service
    /// </summary>
    [DataContract]
    public class SellazaEBankingSoftCertContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// Gets or sets certificate file id
        /// </summary>
        [DataMember]
        public Guid CertificateFileId { get; set; }

        /// <summary>
        /// Gets or sets certificate decryption passphrase
        /// </summary>
        [DataMember]
        public string CertificatePass { get; set; }

        /// <summary>
        /// Gets or sets generated codeA
        /// </summary>
        [DataMember]
        public string CodeA { get; set; }

        /// <summary>
        /// Gets or sets generated codeB
        /// </summary>
        [DataMember]
        public string CodeB { get; set; }

        /// <summary>
        /// Gets or sets initial password
        /// </summary>
        [DataMember]
        public string InitialPassword { get; set; }

        /// <summary>
        /// Gets or sets generated password
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the SellazaEBankingSoftCertContractDTO class.
        /// </summary>
        public SellazaEBankingSoftCertContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SellazaEBankingSoftCertContractDTO class.
        /// </summary>
        /// <param name="c">Service contract reference</param>
        public SellazaEBankingSoftCertContractDTO(ContractDetailDTO c)
            : base(c)
        {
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
            // Dispatches to the soft-certificate overload of HandleSellazaEBanking, chosen by
            // this record's static type. A null visitor yields default(T).
            return v == null ? default(T) : v.HandleSellazaEBanking(this);
        }
    }
}
