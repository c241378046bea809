namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System;
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// Ebics contract for certificate based authentication
    /// </summary>
    [DataContract]
    public class EbicsCertificateContractDTO : EbicsBaseContractDTO
    {
        /// <summary>
        /// Gets or sets identifier of the file with X.509 authentication certificate
        /// </summary>
        [DataMember]
        public Guid AuthPublicCertId { get; set; }

        /// <summary>
        /// Gets or sets identifier of the file with private authentication key
        /// </summary>
        [DataMember]
        public Guid AuthPrivateCertId { get; set; }

        /// <summary>
        /// Gets or sets password used to decrypt authentication key file
        /// </summary>
        [DataMember]
        public string AuthPrivateCertPass { get; set; }

        /// <summary>
        /// Gets or sets a shared secret for X9.17_A006 EBICS key generation standard
        /// </summary>
        [DataMember]
        public string AuthBazooga { get; set; }

        /// <summary>
        /// Gets or sets identifier of the file with X.509 encryption certificate
        /// </summary>
        [DataMember]
        public Guid CryptoPublicCertId { get; set; }

        /// <summary>
        /// Gets or sets identifier of the file with private encryption key
        /// </summary>
        [DataMember]
        public Guid CryptoPrivateCertId { get; set; }

        /// <summary>
        /// Gets or sets password used to decrypt encryption key file
        /// </summary>
        [DataMember]
        public string CryptoPrivateCertPass { get; set; }

        /// <summary>
        /// Gets or sets a shared secret for X9.17_A006 EBICS key generation standard
        /// </summary>
        [DataMember]
        public string CryptoBazooga { get; set; }

        /// <summary>
        /// Gets or sets identifier of the file with X.509 signature certificate
        /// </summary>
        [DataMember]
        public Guid SignPublicCertId { get; set; }

        /// <summary>
        /// Gets or sets identifier of the file with private signature key
        /// </summary>
        [DataMember]
        public Guid SignPrivateCertId { get; set; }

        /// <summary>
        /// Gets or sets password used to decrypt signature key file
        /// </summary>
        [DataMember]
        public string SignPrivateCertPass { get; set; }

        /// <summary>
        /// Gets or sets a shared secret for X9.17_A006 EBICS key generation standard
        /// </summary>
        [DataMember]
        public string SignBazooga { get; set; }

        /// <summary>
        /// Gets or sets content of the file with X.509 authentication certificate
        /// </summary>
        [DataMember]
        public byte[] AuthPublicCertContent { get; set; }

        /// <summary>
        /// Gets or sets content of the file with private authentication key
        /// </summary>
        [DataMember]
        public byte[] AuthPrivateCertContent { get; set; }

        /// <summary>
        /// Gets or sets content of the file with X.509 encryption certificate
        /// </summary>
        [DataMember]
        public byte[] CryptoPublicCertContent { get; set; }

        /// <summary>
        /// Gets or sets content of the file with private encryption key
        /// </summary>
        [DataMember]
        public byte[] CryptoPrivateCertContent { get; set; }

        /// <summary>
        /// Gets or sets content of the file with X.509 signature certificate
        /// </summary>
        [DataMember]
        public byte[] SignPublicCertContent { get; set; }

        /// <summary>
        /// Gets or sets content of the file with private signature key
        /// </summary>
        [DataMember]
        public byte[] SignPrivateCertContent { get; set; }

        /// <summary>
        /// Initializes a new instance of the EbicsCertificateContractDTO class.
        /// </summary>
        public EbicsCertificateContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the EbicsCertificateContractDTO class.
        /// </summary>
        /// <param name="c">Service contract reference</param>
        /// <param name="hostId">EBICS host identifier</param>
        public EbicsCertificateContractDTO(ContractDetailDTO c, string hostId)
            : base(c, hostId)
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
            // Shares the HandleEbics name with the standard record; overload resolution on this
            // record's type selects the certificate overload. A null visitor yields default(T).
            return v == null ? default(T) : v.HandleEbics(this);
        }
    }
}
