/*
 * Parses the EBICS response to a download initialisation request and holds its results.
 * ParseResponse checks the root element, then hands the XML, the bank's authentication key from
 * the partner keys and the client's own HIA keys to the platform's EbicsManager. That manager
 * writes the header and body return codes, transaction id and phase, segment data, order data and
 * SignProofString back into this object's fields by reference. GetResultDetails then copies those
 * fields out, so it must be called after ParseResponse to see parsed values.
 */
using System;
using System.Xml.Linq;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Response
{
    internal class ResponseTypeDwnldInitialisationData :
        ResponseBase
    {
        private readonly IHelperManager _specificPlatform;
        private string _hostId;

        private string _resultHeaderReturnCode = string.Empty;
        private string _resultHeaderReportText = string.Empty;

        private string _resultBodyReturnCode = string.Empty;

        private string _resultTransactionId = string.Empty;
        private string _resultTransactionPhase = string.Empty;
        private int _resultNumSegments;
        private int _resultSegmentNumber;
        private string _resultOrderData = string.Empty;
        /// <summary>
        /// Defaults to true: before parsing, or if the parser leaves it unassigned, the response
        /// reads as the last segment.
        /// </summary>
        private bool _resultLastSegment = true;

        public ResponseTypeDwnldInitialisationData(IHelperManager specificPlatform, string responseXML, ClientConfiguration config, string hostId, string ebicsVersion)
            : base(responseXML, config, ebicsVersion)
        {
            this._hostId = hostId;
            _resultNumSegments = 0;
            this._specificPlatform = specificPlatform;
        }

        public enum ExpectedEncoding
        {
            Iso8859dash1,
            defaultEncoding
        }

        /// <summary>
        /// The root is matched on its local name in lower case, so prefix and namespace are
        /// ignored; any root other than ebicsResponse throws, and a successful parse returns 0.
        /// </summary>
        public int ParseResponse(ExpectedEncoding expectedEncoding)
        {
            var xmlDoc = XDocument.Parse(ResponseXml, LoadOptions.PreserveWhitespace);
            if (xmlDoc == null || xmlDoc.Root == null)
                throw new Exception("Response document is null");

            string rootName = xmlDoc.Root.Name.LocalName.ToLower();
            if (rootName == "ebicsresponse")
                return ParseEbicsResponse(expectedEncoding);

                throw new Exception(string.Format("Unknown Root-Element <{0}>", xmlDoc.Root.Name.LocalName));
        }

        private int ParseEbicsResponse(ExpectedEncoding expectedEncoding)
        {
            string nameSpace = EbicsNameSpaces.GetEbicsXmlns(EbicsVersion);

            // Both calls throw if the configuration holds no usable authentication key for
            // _hostId.
            byte[] bankexponent = GetBankKey(_hostId, RsaKeyType.PublicAuthExp);
            byte[] bankmodulus = GetBankKey(_hostId, RsaKeyType.PublicAuthModulus);

            // The client's own HIA key material is passed both as strings and as the RsaKeys
            // object.
            string modulusStr = Config.KeysHiaCryp.GetModulusString(false);
            string exponentStr = Config.KeysHiaCryp.GetExponentString(false);


            string encoding = string.Empty;


            // Any value other than Iso8859dash1 means UTF-8.
            if (expectedEncoding == ExpectedEncoding.Iso8859dash1)
                encoding = "ISO-8859-1";
            else
                encoding = "UTF-8";

            // Each ref field keeps its previous value unless the manager assigns it.
            _specificPlatform.EbicsManager
                .ParseDownloadEbicsResponse(ResponseXml,
                                            nameSpace,
                                            encoding,
                                            _hostId, 
                                            bankexponent, 
                                            bankmodulus,
                                            modulusStr, 
                                            exponentStr, 
                                            Config.KeysHiaCryp.RsaKeys,
                                            ref _resultHeaderReturnCode, 
                                            ref _resultHeaderReportText, 
                                            ref _resultBodyReturnCode,
                                            ref _resultTransactionId, 
                                            ref _resultTransactionPhase, 
                                            ref _resultNumSegments,
                                            ref _resultSegmentNumber, 
                                            ref _resultLastSegment, 
                                            ref _resultOrderData,
                                            ref SignProofString);
            return 0;
        }

        /// <summary>
        /// Before ParseResponse runs, this yields empty strings, zero counts and true for
        /// isLastSegment.
        /// </summary>
        public void GetResultDetails(out string headerReturnCode, out string headerReportText, out string bodyReturnCode,
                                     out string transactionId, out string transactionPhase,
                                     out int numSegments, out int segmentNumber,
                                     out bool isLastSegment, out string orderData)
        {
            headerReturnCode = _resultHeaderReturnCode;
            headerReportText = _resultHeaderReportText;
            bodyReturnCode = _resultBodyReturnCode;
            transactionId = _resultTransactionId;
            transactionPhase = _resultTransactionPhase;
            numSegments = _resultNumSegments;
            segmentNumber = _resultSegmentNumber;
            isLastSegment = _resultLastSegment;
            orderData = _resultOrderData;
        }
    }
}
