namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System;
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// Alvier contract implementation
    /// </summary>
    [DataContract]
    public class AlvierContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// Gets or sets certificate file id.
        /// </summary>
        [DataMember]
        public Guid CertFileId { get; set; }

        /// <summary>
        /// Gets or sets certificate decryption passphrase.
        /// </summary>
        [DataMember]
        public string CertificatePass { get; set; }

        /// <summary>
        /// Gets or sets hashed userid+password
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the AlvierContractDTO class.
        /// </summary>
        public AlvierContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the AlvierContractDTO class.
        /// </summary>
        /// <param name="c">Service contract reference</param>
        public AlvierContractDTO(ContractDetailDTO c)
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
        /// -
        /// </returns>
        public override T Accept<T>(IContractVisitor<T> v)
        {
            // A null visitor yields default(T); otherwise dispatches to the Alvier handler.
            return v == null ? default(T) : v.HandleAlvier(this);
        }
    }
}
