/*
 * Plain result holders that carry outcomes of salary-declaration calls to callers: a pair of
 * response context and salary result, a generic wrapper of warnings, info and a payload object,
 * and transmission, interoperability and status summaries. The summary classes with constructors
 * start their strings as empty rather than null.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Brirelio.Elm.Transmitter.Proxy.Sd20130514.SalaryDeclarationContainer;

namespace QuaroLor
{
    internal class GetResultResponse
    {
        public ResponseContextType ResponseContext;
        public SalaryResultType SalaryResult;

        public GetResultResponse(ResponseContextType responseContext, SalaryResultType salaryResult)
        {
            ResponseContext = responseContext;
            SalaryResult = salaryResult;
        }
    }

    /// <summary>
    /// Wraps a GetResultResponse and a SalaryResultType in a generic structure so that
    /// both results are treated the same. The SalaryResultType has a "choice" should be
    /// choice=0 for custom result, i.e. the SfHcmResult.
    /// </summary>
    internal class SalaryResultGeneric
    {
        public SalaryResultGeneric(NotificationType1[] warning, NotificationType1[] info, 
            object item)
        {
            Warning = warning;
            Info = info;
            Item = item;
        }

        public NotificationType1[] Warning { get; set; }
        public NotificationType1[] Info { get; set; }
        /// <summary>
        /// Typed as object, so readers must check its runtime type before use.
        /// </summary>
        public object Item { get; set; }
    }

    public class TransmissionResult
    {
        public TransmissionResult()
        {
            IsSuccessful = false;
            ExpectedAvailability = DateTime.MinValue;
            ResultState = TransmissionResultState.None;
            // The chained assignment sets both Error and SdFault to the empty string.
            Error = SdFault = string.Empty;
        }

        public bool IsSuccessful { get; set; }
        public TransmissionResultState ResultState { get; set; }
        /// <summary>
        /// The constructor does not set this, so it starts false and is independent of
        /// ExpectedAvailability holding DateTime.MinValue.
        /// </summary>
        public bool ExpectedAvailabilitySpecified { get; set; }
        public DateTime ExpectedAvailability { get; set; }
        /// <summary>
        /// Computed on every read in the current culture's short date format; with the default
        /// value it shows a date in year 1.
        /// </summary>
        public string ExpectedAvailabilityString => ExpectedAvailability.ToShortDateString();
        public string Error { get; set; }
        public string SdFault { get; set; }
    }

    public class InteroperabilityResult
    {
        /// <summary>
        /// There is no constructor, so the strings here stay null until assigned.
        /// </summary>
        public string lcError;
        public string lcUmlautString;
        public DateTime ldDateTime;
        public bool llFirstOperandIsCorrect;
        /// <summary>
        /// These are double while CheckInteroperabilityResponse carries decimal, so filling them
        /// needs a conversion.
        /// </summary>
        public double lnAdditionResult;
        public double lnSubtractionResult;
    }

    public class StatusResults
    {
        public StatusResults()
        {
            Error = string.Empty;
            SdFault = string.Empty;
            ResponseID = string.Empty;
            Result = string.Empty;
            Plausibility = string.Empty;
            Finished = false;
        }

        public string Error { get; set; }
        public string SdFault { get; set; }
        public string ResponseID { get; set; }
        public string Result { get; set; }
        public string Plausibility { get; set; }
        public bool Finished { get; set; }
    }
}
