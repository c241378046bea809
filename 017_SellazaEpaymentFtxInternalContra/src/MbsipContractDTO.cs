namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// MBSIP connection contract implementation
    /// </summary>
    [DataContract]
    public class MbsipContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// Gets or sets generated password
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets client User ID
        /// </summary>
        [DataMember]
        public string UserID { get; set; }

        /// <summary>
        /// Initializes a new instance of the MbsipContractDTO class.
        /// </summary>
        public MbsipContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the MbsipContractDTO class.
        /// </summary>
        /// <param name="c">Service contract reference</param>
        public MbsipContractDTO(ContractDetailDTO c)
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
            // A null visitor yields default(T).
            return v == null ? default(T) : v.HandleMbsip(this);
        }
    }
}
