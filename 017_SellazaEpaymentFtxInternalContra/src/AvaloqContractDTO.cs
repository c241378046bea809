namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// Avaloq contract implementation
    /// </summary>
    [DataContract]
    public class AvaloqContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// Gets or sets generated password
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the AvaloqContractDTO class.
        /// </summary>
        public AvaloqContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the AvaloqContractDTO class.
        /// </summary>
        /// <param name="c">Service contract reference</param>
        public AvaloqContractDTO(ContractDetailDTO c)
            : base(c)
        {
        }

        /// <summary>
        /// Hairy implementation of visitor pattern.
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
            // A null visitor yields default(T) instead of throwing; for reference types that is
            // null.
            return v == null ? default(T) : v.HandleAvaloq(this);
        }
    }
}
