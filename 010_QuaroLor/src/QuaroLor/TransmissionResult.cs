using System;
using QuaroLor.Brirelio.Elm.Transmitter.Proxy.Sd20090803;
using Brirelio.Elm.Transmitter;

namespace QuaroLor
{
    /// <summary>
    /// host wrapper class including result evaluation
    /// </summary>
    public class TransmissionResult
    {
        /// <summary>
        /// initialisation
        /// </summary>
        public TransmissionResult()
        {
            // A new result reports failure until a caller sets IsSuccessful;
            // ExpectedAvailabilitySpecified stays false by default.
            IsSuccessful = false;
            ExpectedAvailability = DateTime.MinValue;
            ResultState = TransmissionResultState.None;
            // The chained assignment leaves both Error and SdFault empty rather than null.
            Error = SdFault = string.Empty;
        }

        /// <summary>
        /// true if processing was successfull
        /// </summary>
        public bool IsSuccessful { get; set; }

        /// <summary>
        /// typed result
        /// </summary>
        public TransmissionResultState ResultState { get; set; }

        /// <summary>
        /// true if any information available which date the declaration will be settled
        /// </summary>
        public bool ExpectedAvailabilitySpecified { get; set; }

        /// <summary>
        /// if the declaration will be settled the Brirelio responsible will send more informations at this date
        /// </summary>
        public DateTime ExpectedAvailability { get; set; }

        /// <summary>
        /// in case of error as free text
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Brirelio fault
        /// </summary>
        public string SdFault { get; set; }

        /// <summary>
        /// expected availability date as formatted string
        /// </summary>
        public string ExpectedAvailabilityString
        {
            // Formats with the current culture. An unset value prints DateTime.MinValue, so check
            // ExpectedAvailabilitySpecified first.
            get { return ExpectedAvailability.ToShortDateString(); }
        }
    }
}
