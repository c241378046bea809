namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx
{
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
    using Sellaza.Epayment.Ftx.DataContracts;
    using Sellaza.Epayment.Ftx.InternalContracts;

    using ZalviRia.ServiceContracts;

    /// <summary>
    /// Base class for UBS OFX jobs. Classname = UbsBase.
    /// </summary>
    public abstract class UbsBase : BaseService
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UbsBase" /> class.
        /// </summary>
        /// <param name="ftxIntraService">
        /// Object of IFtxIntraService
        /// </param>
        /// <param name="specificPlatform">
        /// The specific platform.
        /// </param>
        /// <param name="ftxLogger">Ftx File Logger</param>
        /// <param name="logType">Structured Log Type</param>
        protected UbsBase(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the zero-padded transaction id from the counter.
        /// </summary>
        /// <param name="transactionIdCounter">
        /// TransactionIdCounter
        /// </param>
        /// <returns>
        /// Transaction Id
        /// </returns>
        protected string GetTransactionId(int transactionIdCounter)
        {
            // Transaction ids are zero-padded on the left to TRANSACTION_ID_LENGTH (36). For
            // example, counter 42 gives 34 zeros followed by "42". A negative counter keeps its
            // sign after the zeros, such as 34 zeros then "-5". An int has at most 11 characters,
            // so the padding is never negative.
            var paddingRequired = UbsOfxConstants.TRANSACTION_ID_LENGTH - transactionIdCounter.ToString().Length;

            var transactionId = "0".PadRight(paddingRequired, '0');
            transactionId += transactionIdCounter;

            return transactionId;
        }

        /// <summary>
        /// Gets the language code corresponding to bank language.
        /// </summary>
        /// <param name="languageCode">
        /// Language Code
        /// </param>
        /// <returns>
        /// Language Code corresponding to Bank's Language
        /// </returns>
        protected string GetLanguageHeaderValue(string languageCode)
        {
            // Unknown codes, including null, fall through to the default and get "de-CH", the same
            // value as "GER". Matching is case-sensitive, so "eng" also gets "de-CH".
            switch (languageCode)
            {
                case "ENG":
                    return "en-US ";
                case "GER":
                    return "de-CH";
                case "ITA":
                    return "it-CH";
                case "FRA":
                    return "fr-CH";
                default:
                    return "de-CH";
            }
        }

        #endregion
    }
}
