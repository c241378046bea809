namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx
{
    /// <summary>
    /// Holds constant values. Classname = Mt940Constants.
    /// </summary>
    public static class Mt940Constants
    {
        /// <summary>
        /// Gets reference.
        /// </summary>
        public static readonly string REFERENCE = "NONREF";

        /// <summary>
        /// Gets buchungsschluessel.
        /// </summary>
        public static readonly string BUCHUNGSSCHLUESSEL = "    ";

        /// <summary>
        /// Gets balance type.
        /// </summary>
        public static readonly string BALANCE_TYPE = "F";
    }
}
