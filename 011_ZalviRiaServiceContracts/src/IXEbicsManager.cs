/*
 * Parses three kinds of EBICS response XML: download, key management and upload. Each returns an
 * int and hands the parsed header, body and key fields back through ref or out parameters.
 */
namespace ZalviRia.ServiceContracts
{
    using System;

    public interface IXEbicsManager
    {
        /// <summary>
        /// Download parsing also takes the host id, an exponent and modulus, and the HIA encryption
        /// key data. It reports the segment position through resultSegmentNumber, resultNumSegments
        /// and resultIsLastSegment, and returns the order data and sign proof.
        /// </summary>
        int ParseDownloadEbicsResponse(
            string responseXml,
            string ebicsNameSpace,
            string expectedEncoding,
            string hostId,
            byte[] exponent,
            byte[] modulus,
            string keysHiaCrypModulusString,
            string keysHiaCrypExponentString,
            IRSACryptoServiceProvider keysHiaCrypRsaKeys,
            ref string resultHeaderReturnCode,
            ref string resultHeaderReportText,
            ref string resultBodyReturnCode,
            ref string resultTransactionId,
            ref string resultTransactionPhase,
            ref int resultNumSegments,
            ref int resultSegmentNumber,
            ref bool resultIsLastSegment,
            ref string resultOrderData,
            ref string signProofString);

        /// <summary>
        /// Every result here is an out parameter, so each one is assigned before a normal return.
        /// tsAccespted is nullable, so it can carry no value.
        /// </summary>
        int ParseEbicsKeyManagementResponse(
            string responseXml,
            string ebicsNameSpace,
            string keysHiaCrypModulusString,
            string keysHiaCrypExponentString,
            IRSACryptoServiceProvider keysHiaCrypRsaKeys,
            out string xmlFragment,
            out string hostId,
            out string modulusAuthB64,
            out string exponentAuthB64,
            out string versionAuth,
            out string modulusCryptB64,
            out string exponentCryptB64,
            out string versionCrypt,
            out bool accepted,
            out DateTime tsReceived,
            out DateTime? tsAccespted);

        /// <summary>
        /// Upload parsing returns only header and body codes plus the transaction id and phase. As
        /// ref parameters, these must be initialized by the caller and may be overwritten.
        /// </summary>
        int ParseUploadEbicsResponse(
            string responseXml,
            string ebicsNameSpace,
            ref string resultHeaderReturnCode,
            ref string resultHeaderReportText,
            ref string resultBodyReturnCode,
            ref string resultTransactionId,
            ref string resultTransactionPhase);
    }
}
