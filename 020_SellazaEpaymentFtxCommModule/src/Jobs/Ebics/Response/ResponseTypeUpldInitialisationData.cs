/*
 * Parses the EBICS response to an upload initialisation request. ParseResponse checks the root
 * element and lets the platform's EbicsManager fill the header and body return codes, report text,
 * transaction id and phase into this object's fields by reference; the getters read those fields
 * afterwards.
 */
using System;
using System.Xml.Linq;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics;
using Sellaza.Epayment.Ftx.DataContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Response
{
    public class ResponseTypeUpldInitialisationData 
        : ResponseBase
    {
        private string _hostId;
        private readonly IHelperManager _specificPlatform;

        private string _resultHeaderReturnCode = string.Empty;
        private string _resultHeaderReportText = string.Empty;

        private string _resultBodyReturnCode = string.Empty;

        private string _resultTransactionId = string.Empty;
        private string _resultTransactionPhase = string.Empty;

        public ResponseTypeUpldInitialisationData(IHelperManager specificPlatform, string responseXML, ClientConfiguration config, string hostId, string ebicsVersion)
            : base(responseXML, config, ebicsVersion)
        {
            this._hostId = hostId;
            this._specificPlatform = specificPlatform;
        }

        public int ParseResponse()
        {
            var xmlDoc = XDocument.Parse(ResponseXml, LoadOptions.PreserveWhitespace);
            if (xmlDoc == null || xmlDoc.Root == null)
                throw new Exception("Response document is null");

            string rootName = xmlDoc.Root.Name.LocalName.ToLower();
            // Matched on the lower-cased local name; any other root throws.
            if (rootName == "ebicsresponse")
                return ParseEbicsResponse();
            throw new Exception(string.Format("Unknown Root-Element <{0}>", xmlDoc.Root.Name.LocalName));            
        }

        private int ParseEbicsResponse()
        {
            // Unlike the download and key-management parsers, this returns the manager's own
            // return value rather than a fixed 0.
            return _specificPlatform.EbicsManager.ParseUploadEbicsResponse(ResponseXml, EbicsNameSpace,
                        ref _resultHeaderReturnCode, ref _resultHeaderReportText, ref _resultBodyReturnCode,
                        ref _resultTransactionId, ref _resultTransactionPhase);
        }

        /// <summary>
        /// Before ParseResponse runs, every output is an empty string.
        /// </summary>
        internal void GetResultDetails(out string headerReturnCode, out string headerReportText, out string bodyReturnCode,
           out string transactionId, out string transactionPhase)
        {
            headerReturnCode = _resultHeaderReturnCode;
            headerReportText = _resultHeaderReportText;
            bodyReturnCode = _resultBodyReturnCode;
            transactionId = _resultTransactionId;
            transactionPhase = _resultTransactionPhase;
        }

        /// <summary>
        /// Returns the stored header report text alone, for callers that need nothing else from the
        /// header.
        /// </summary>
        internal string GetHeaderReportText()
        {
            return _resultHeaderReportText;
        }

        /// <summary>
        /// Returns the stored header return code alone, which GetResultDetails also yields among
        /// its other outputs.
        /// </summary>
        internal string GetHeaderRc()
        {
            return _resultHeaderReturnCode;
        }
    }
}
