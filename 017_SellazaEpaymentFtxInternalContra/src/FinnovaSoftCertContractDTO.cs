namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System;
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// Finnova soft certificate based service
    /// </summary>
    [DataContract]
    public class FinnovaSoftCertContractDTO : ContractBaseDTO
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
        /// Gets or sets hashed password + user id
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the FinnovaSoftCertContractDTO class.
        /// </summary>
        public FinnovaSoftCertContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the FinnovaSoftCertContractDTO class.
        /// </summary>
        /// <param name="c">Service contract reference</param>
        public FinnovaSoftCertContractDTO(ContractDetailDTO c)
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
            // Shares the HandleFinnova name with the standard record; overload resolution on this
            // record's type selects the soft-certificate overload. A null visitor yields
            // default(T).
            return v == null ? default(T) : v.HandleFinnova(this);
        }
    }
}
