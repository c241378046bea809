/*
 * Parses the EBICS response to an upload request and keeps the return codes, report text and
 * transaction data. In the Transfer phase it also keeps the segment number the bank confirmed.
 * ParseResponse accepts only an ebicsResponse root, and ParseEbicsResponse requires both return
 * codes, TransactionPhase and ReportText. The getters expose what was read, where -1 and null mean
 * no segment was confirmed.
 */
using System;
using System.Xml;

namespace NorviVo
{
  class ClassResponseTypeUpldInitialisationData : ClassResponseBase
  {
    private string hostId;
    private string resultHeaderReturnCode = string.Empty;
    private string resultHeaderReportText = string.Empty;
    private string resultBodyReturnCode = string.Empty;
    private string resultTransactionId = string.Empty;
    private string resultTransactionPhase = string.Empty;
    /// <summary>
    /// Stays -1 until a Transfer-phase response reports a SegmentNumber.
    /// </summary>
    private int confirmedUploadSegmentNr = -1;
    /// <summary>
    /// Stays null when no lastSegment value was read.
    /// </summary>
    private bool? isLastSegment = null;

    public ClassResponseTypeUpldInitialisationData(string responseXML, ClassClientConfiguration config, string hostId, string ebicsVersion)
    : base(responseXML, config, ebicsVersion)
    {
      this.hostId = hostId;
    }

    public int ParseResponse()
    {
      string strRoot = (responseDoc.DocumentElement).LocalName.ToLower();

      if (strRoot == "ebicsresponse")
        return ParseEbicsResponse();

      throw new Exception(String.Format("Unknown Root-Element <{0}>", responseDoc.DocumentElement.LocalName));
    }

    // --------------------------
    // -- Parse Document Method
    // --------------------------

    private int ParseEbicsResponse()
    {
      XmlNodeList xnl = responseDoc.GetElementsByTagName("header", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <header> not found.");

      XmlElement xeHeader = (XmlElement)xnl[0];
      xnl = xeHeader.GetElementsByTagName("ReturnCode", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <ReturnCode> (in <header>) not found.");
      resultHeaderReturnCode = xnl[0].InnerText;

      xnl = xeHeader.GetElementsByTagName("TransactionPhase", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <TransactionPhase> (in <header>) not found.");
      string transaktionPhase = xnl[0].InnerText;

      xnl = responseDoc.GetElementsByTagName("body", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <body>) not found.");
      XmlElement xeBody = (XmlElement)xnl[0];

      xnl = xeBody.GetElementsByTagName("ReturnCode", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <ReturnCode> (in <body>) not found.");
      resultBodyReturnCode = xnl[0].InnerText;

      bool skipSegment = false;
      // The phase is compared case-sensitively; any other phase leaves the segment fields unset.
      if (transaktionPhase == "Transfer")
      {
        xnl = xeHeader.GetElementsByTagName("SegmentNumber", ebicsNameSpace);
        // A missing SegmentNumber throws only when both codes are "000000"; with an error code the
        // segment is skipped and the fields keep -1 and null.
        if ((xnl == null) || (xnl.Count != 1))
        {
          // a005: If a confirmation is once missed later on you will get this error
          if (resultHeaderReturnCode == "000000" && resultBodyReturnCode == "000000")
            throw new Exception("Node <SegmentNumber> (in <header>) not found.");
          skipSegment = true;
        }
        else
        {
          // Non-numeric text makes Convert.ToInt32 throw a FormatException, which is not wrapped.
          confirmedUploadSegmentNr = Convert.ToInt32(xnl[0].InnerText);
        }
        if (!skipSegment)
        {
          XmlElement ew = (XmlElement)xnl[0];
          if (!ew.HasAttribute("lastSegment"))
            throw new Exception("Attribue 'lastSegment' in node <SegmentNumber> (in <header>) not found.");
          // Only the exact text "true" gives true; "TRUE" or "1" give false.
          isLastSegment = ew.GetAttribute("lastSegment") == "true";
        }
      }

      xnl = xeHeader.GetElementsByTagName("ReportText", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <ReportText> (in <header>) not found.");
      resultHeaderReportText = xnl[0].InnerText;

      xnl = xeHeader.GetElementsByTagName("TransactionID", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count == 0))
      {
        resultTransactionId = string.Empty;
      }
      else
      {
        resultTransactionId = xnl[0].InnerText;

        // The phase is reported only when a TransactionID exists, so a response without one yields
        // an empty transactionPhase even though the phase was read above.
        xnl = xeHeader.GetElementsByTagName("TransactionPhase", ebicsNameSpace);
        if ((xnl == null) || (xnl.Count == 0))
          resultTransactionPhase = string.Empty;
        else
          resultTransactionPhase = xnl[0].InnerText;
      }

      return 0;
    }

    // --------------------------
    // -- Calling Interface
    // --------------------------

    internal void GetResultDetails(out string headerReturnCode, out string headerReportText, out string bodyReturnCode,
                                   out string transactionId, out string transactionPhase)
    {
      headerReturnCode = resultHeaderReturnCode;
      headerReportText = resultHeaderReportText;
      bodyReturnCode = resultBodyReturnCode;
      transactionId = resultTransactionId;
      transactionPhase = resultTransactionPhase;
    }

    internal string GetHeaderReportText()
    {
      return resultHeaderReportText;
    }
    internal string GetHeaderRc()
    {
      return resultHeaderReturnCode;
    }
    /// <summary>
    /// Returns -1 and null unless a Transfer-phase response carried a SegmentNumber.
    /// </summary>
    internal void GetSegmentInformation(out int segmentNumber, out bool? isLastSegment)
    {
      segmentNumber = confirmedUploadSegmentNr;
      isLastSegment = this.isLastSegment;
    }
  }
}
