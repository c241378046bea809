namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// Ebics contract for standard authentication
    /// </summary>
    [DataContract]
    public class EbicsStandardContractDTO : EbicsBaseContractDTO
    {
        /// <summary>
        /// Gets or sets client private auth key
        /// </summary>
        [DataMember]
        public string AuthClientPrivateKey { get; set; }

        /// <summary>
        /// Gets or sets client public auth key
        /// </summary>
        [DataMember]
        public string AuthClientPublicKey { get; set; }

        /// <summary>
        /// Gets or sets client private crypto key
        /// </summary>
        [DataMember]
        public string CryptoClientPrivateKey { get; set; }

        /// <summary>
        /// Gets or sets client public crypto key
        /// </summary>
        [DataMember]
        public string CryptoClientPublicKey { get; set; }

        /// <summary>
        /// Gets or sets client private signature key
        /// </summary>
        [DataMember]
        public string SignClientPrivateKey { get; set; }

        /// <summary>
        /// Gets or sets client public signature key
        /// </summary>
        [DataMember]
        public string SignClientPublicKey { get; set; }

        /// <summary>
        /// Initializes a new instance of the EbicsStandardContractDTO class
        /// </summary>
        public EbicsStandardContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the EbicsStandardContractDTO class
        /// </summary>
        /// <param name="c">Service contract reference</param>
        /// <param name="hostId">EBICS host identifier</param>
        public EbicsStandardContractDTO(ContractDetailDTO c, string hostId)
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
            // Shares the HandleEbics name with the certificate record; overload resolution on this
            // record's type selects the standard-key overload. A null visitor yields default(T).
            return v == null ? default(T) : v.HandleEbics(this);
        }
    }
}
