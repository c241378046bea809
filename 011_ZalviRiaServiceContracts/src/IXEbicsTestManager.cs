/*
 * Examines one EBICS message, the one passed to IHelperManager.GetXEbicsTestManager.
 * AnalyseMessage works against a namespace, while GetDetailedState and GetXmlValidationMessage
 * report the outcome.
 */
namespace ZalviRia.ServiceContracts
{
    using System;

    public interface IXEbicsTestManager
    {
        bool IsClassTestEbicsMessage1Active();
        string GetRootElementName(bool throwExceptionIfError);
        /// <summary>
        /// All six outputs are out parameters and are assigned on every normal return.
        /// </summary>
        void GetDetailedState(out bool boolAnalyseValid, out bool withError, out bool withWarning, out Exception lastException, out uint validationListErrorsCount, out uint validationListWarningsCount);
        string GetXmlValidationMessage(bool getError, int index);

        bool AnalyseMessage(string ebicsNamespace);

        void DisplayDebugResult(string msgBoxTitle);
    }
}
