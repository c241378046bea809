namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// eFinance connection contract implementation
    /// </summary>
    [DataContract]
    public class EFinanceContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// Gets or sets a user ID of the signatory
        /// </summary>
        [DataMember]
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets a password for the signatory
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the connection is private
        /// or corporate
        /// </summary>
        [DataMember]
        public bool IsPrivateCustomer { get; set; }

        /// <summary>
        /// Initializes a new instance of the EFinanceContractDTO class
        /// </summary>
        public EFinanceContractDTO()
        {
            // Set here because the default for bool would be false. Deserialization bypasses
            // constructors, so a stored record without this member restores as false.
            this.IsPrivateCustomer = true;
        }

        /// <summary>
        /// Initializes a new instance of the EFinanceContractDTO class
        /// </summary>
        /// <param name="c">Service contract reference</param>
        public EFinanceContractDTO(ContractDetailDTO c)
            : base(c)
        {
            // Same default as the parameterless constructor; a new record counts as a private
            // customer unless changed.
            this.IsPrivateCustomer = true;
        }

        /// <summary>
        /// Gets a unique number of the contract in contract details if any
        /// </summary>
        /// <returns>
        /// Unique number to identify customer
        /// </returns>
        public override string GetUniqueNumber()
        {
            // Without a user id the number is the contract number alone, otherwise Number#UserId,
            // for example "123" or "123#ab". Throws if Contract is null.
            return string.IsNullOrWhiteSpace(this.UserId) ?
                this.Contract.Number :
                string.Format("{0}#{1}", this.Contract.Number, this.UserId);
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
            // A null visitor yields default(T); otherwise dispatches to the eFinance handler.
            return v == null ? default(T) : v.HandleEFinance(this);
        }
    }
}
