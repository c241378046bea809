namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;
    /// <summary>
    /// EVVIZA.NET contract data
    /// </summary>
    [DataContract]
    public class EvvizaNetContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// Gets or sets generated password hash
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the EvvizaNetContractDTO class.
        /// </summary>
        public EvvizaNetContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the EvvizaNetContractDTO class.
        /// </summary>
        /// <param name="c">Service contract reference</param>
        public EvvizaNetContractDTO(ContractDetailDTO c)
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
        /// --
        /// </returns>
        public override T Accept<T>(IContractVisitor<T> v)
        {
            // A null visitor yields default(T); otherwise dispatches to the EVVIZA.NET handler.
            return v == null ? default(T) : v.HandleEvvizaNet(this);
        }
    }
}
