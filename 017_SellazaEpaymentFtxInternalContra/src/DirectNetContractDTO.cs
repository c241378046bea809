namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// DirectNet connection contract implementation
    /// </summary>
    [DataContract]
    public class DirectNetContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// Gets or sets generated password (deprecated)
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the DirectNetContractDTO class.
        /// </summary>
        public DirectNetContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DirectNetContractDTO class.
        /// </summary>
        /// <param name="c">Service contract reference</param>
        public DirectNetContractDTO(ContractDetailDTO c)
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
            // A null visitor yields default(T); otherwise dispatches to the DirectNet handler.
            return v == null ? default(T) : v.HandleDirectNet(this);
        }
    }
}
