namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System.Runtime.Serialization;

    using DataContracts;

    /// <summary>
    /// Standard connection contract implementation for Finnova service
    /// </summary>
    [DataContract]
    public class FinnovaStandardContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// Gets or sets a password used in connection (constant)
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the FinnovaStandardContractDTO class.
        /// </summary>
        public FinnovaStandardContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the FinnovaStandardContractDTO class.
        /// </summary>
        /// <param name="c">
        /// Service contract reference
        /// </param>
        public FinnovaStandardContractDTO(ContractDetailDTO c)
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
            // Shares the HandleFinnova name with the soft-certificate record; overload resolution
            // on this record's type selects the standard overload. A null visitor yields
            // default(T).
            return v == null ? default(T) : v.HandleFinnova(this);
        }
    }
}
