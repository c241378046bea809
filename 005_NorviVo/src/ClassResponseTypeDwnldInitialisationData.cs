/*
 * Parses one EBICS download response and, over successive segments, rebuilds the order data as
 * decompressed bytes. ParseResponse checks the root element. ParseEbicsResponse then reads the
 * return codes, verifies the auth signature and reads the transaction and segment headers. When
 * both return codes are "000000" and a transaction ID is present, the first segment RSA-decrypts
 * the transaction key into aesAlg and middle segments append base64 text to orderDataBuffer. The
 * last segment decodes, AES-decrypts and zlib-decompresses the data into resultOrderByteArray, so
 * one object must parse the segments in order, and SetTargetFile must precede a multi-segment last
 * segment.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Ionic.Zlib;

namespace NorviVo
{
  class ClassResponseTypeDwnldInitialisationData : ClassResponseBase
  {
    public string theXmlFragment = string.Empty;
    private string hostId;
    private string resultHeaderReturnCode = string.Empty;
    private string resultHeaderReportText = string.Empty;
    private string resultBodyReturnCode = string.Empty;
    private string resultTransactionId = string.Empty;
    private string resultTransactionPhase = string.Empty;
    private int resultNumSegments = 0;
    private int resultSegmentNumber = 0;
    private string resultOrderData = string.Empty;
    private byte[] resultOrderByteArray;
    /// <summary>
    /// Starts true so that a response without a SegmentNumber element is treated as complete and
    /// decoded at once.
    /// </summary>
    private bool resultLastSegment = true;
    /// <summary>
    /// Key and zero IV are set while parsing segment 0 or 1, and later segments reuse them; a later
    /// segment parsed without them throws a NullReferenceException.
    /// </summary>
    private RijndaelManaged aesAlg;
    /// <summary>
    /// Holds the base64 text of all segments received so far; segment 1 creates it and each later
    /// segment appends to it.
    /// </summary>
    public StringBuilder orderDataBuffer;
    /// <summary>
    /// Its directory receives the two temporary files used to decode a multi-segment download.
    /// </summary>
    private string theJobsTargetFilename = string.Empty;

    public ClassResponseTypeDwnldInitialisationData(string responseXML, ClassClientConfiguration config, string hostId, string ebicsVersion)
    : base(responseXML, config, ebicsVersion)
    {
      this.hostId = hostId;
    }

    public int ParseResponse()
    {
      // Only the lowercased local name is compared, so the root's namespace and casing are
      // ignored.
      string strRoot = (responseDoc.DocumentElement).LocalName.ToLower();

      if (strRoot == "ebicsresponse")
        return ParseEbicsResponse();

      throw new Exception(String.Format("Unknown Root-Element <{0}>", responseDoc.DocumentElement.LocalName));
    }

    private int ParseEbicsResponse()
    {
      // GetElementsByTagName searches all descendants, so Count != 1 rejects a repeated element as
      // well as a missing one.
      XmlNodeList xnl = responseDoc.GetElementsByTagName("header", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <header> not found.");

      XmlElement xeHeader = (XmlElement)xnl[0];
      xnl = xeHeader.GetElementsByTagName("ReturnCode", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <ReturnCode> (in <header>) not found.");
      resultHeaderReturnCode = xnl[0].InnerText;

      xnl = xeHeader.GetElementsByTagName("ReportText", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <ReportText> (in <header>) not found.");
      resultHeaderReportText = xnl[0].InnerText;

      xnl = responseDoc.GetElementsByTagName("body", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <body>) not found.");
      XmlElement xeBody = (XmlElement)xnl[0];

      xnl = xeBody.GetElementsByTagName("ReturnCode", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <ReturnCode> (in <body>) not found.");
      resultBodyReturnCode = xnl[0].InnerText;

      // Searched in the whole document; CheckAuthSignature from the base class receives the host
      // ID given to the constructor.
      xnl = responseDoc.GetElementsByTagName("AuthSignature", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <AuthSignature> (in <body>) not found.");

      XmlElement xeAuthSignature = (XmlElement)xnl[0];
      CheckAuthSignature(xeAuthSignature, hostId);

      string sNumSegments = string.Empty;
      string sSegmentNumber = string.Empty;

      // TransactionID and TransactionPhase are optional: the first match is used, and a missing
      // element becomes an empty string.
      xnl = xeHeader.GetElementsByTagName("TransactionID", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count == 0))
        resultTransactionId = string.Empty;
      else
        resultTransactionId = xnl[0].InnerText;

      // A missing or empty NumSegments leaves resultNumSegments at its default 0; non-numeric text
      // is rethrown as "Invalid <NumSegments>".
      xnl = xeHeader.GetElementsByTagName("NumSegments", ebicsNameSpace);
      if ((xnl != null) && (xnl.Count != 0))
      {
        sNumSegments = xnl[0].InnerText;
        if (!String.IsNullOrEmpty(sNumSegments))
          try
          {
            resultNumSegments = Convert.ToInt32(sNumSegments);
          }
          catch (Exception x)
          {
            throw new Exception("Invalid <NumSegments>", x);
          }
      }

      xnl = xeHeader.GetElementsByTagName("TransactionPhase", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count == 0))
        resultTransactionPhase = string.Empty;
      else
        resultTransactionPhase = xnl[0].InnerText;

      xnl = xeHeader.GetElementsByTagName("SegmentNumber", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count == 0))
        resultSegmentNumber = 0;
      else
      {
        sSegmentNumber = xnl[0].InnerText;
        if (!String.IsNullOrEmpty(sSegmentNumber))
          try
          {
            resultSegmentNumber = Convert.ToInt32(sSegmentNumber);
          }
          catch (Exception x)
          {
            throw new Exception("Invalid <SegmentNumber>", x);
          }
        XmlElement xeSegmentNumber = (XmlElement)xnl[0];
        string strAttributeLastSegment = xeSegmentNumber.GetAttribute("lastSegment");
        // lastSegment="TRUE" gives true, "False" gives false, and a missing or empty attribute
        // also gives false.
        resultLastSegment = !String.IsNullOrEmpty(strAttributeLastSegment) && (strAttributeLastSegment.ToLower() != "false");
      }

      // Without both "000000" codes and a transaction ID, nothing is decrypted and orderData is
      // reported empty.
      if ((resultHeaderReturnCode == "000000") && (resultBodyReturnCode == "000000") && !String.IsNullOrEmpty(resultTransactionId))
      {
        // True for 0 (no SegmentNumber header) and for 1 (first segment); only these read the
        // transaction key.
        if (resultSegmentNumber < 2)
        {
          xnl = xeBody.GetElementsByTagName("TransactionKey", ebicsNameSpace);
          if ((xnl == null) || (xnl.Count != 1))
            throw new Exception("Node <TransactionKey> not found.");
          string sEncodedTransactionKeyAndDigestsValue = xnl[0].InnerText;
          byte[] encryptedKey = Convert.FromBase64String(sEncodedTransactionKeyAndDigestsValue);

          xnl = xeBody.GetElementsByTagName("EncryptionPubKeyDigest", ebicsNameSpace);
          if ((xnl == null) || (xnl.Count != 1))
            throw new Exception("Node <EncryptionPubKeyDigest> not found.");
          XmlElement xeEncryptionPubKeyDigest = (XmlElement)xnl[0];
          string sEncryptionPubKeyDigestValue = xeEncryptionPubKeyDigest.InnerText;
          string sEncryptionPubKeyDigestAlgorithm = xeEncryptionPubKeyDigest.GetAttribute("Algorithm");
          string sEncryptionPubKeyDigestVersion = xeEncryptionPubKeyDigest.GetAttribute("Version");

          // The version must equal E002 ignoring case, and the algorithm must match
          // EbicsDigestMethod from the base class.
          if (sEncryptionPubKeyDigestVersion.ToUpper() != "E002")
            throw new Exception(string.Format("Invalid Digest Version (received: {0}, expected: {1}", sEncryptionPubKeyDigestVersion, "E002"));
          if (sEncryptionPubKeyDigestAlgorithm.ToLower() != EbicsDigestMethod.ToLower())
            throw new Exception(string.Format("Invalid Digest Algorithm (received: {0}, expected: {1}", sEncryptionPubKeyDigestAlgorithm, EbicsDigestMethod));

          // CreateHash builds the expected digest from this client's own encryption key exponent
          // and modulus, and it must equal the received text exactly.
          string sPubModulus = config.keysHiaCryp.GetModulusString(false);
          string sPubExponent = config.keysHiaCryp.GetExponentString(false);
          string sDigest = CreateHash(sPubExponent, sPubModulus);
          if (sEncryptionPubKeyDigestValue != sDigest)
            throw new Exception("Invalid EncryptionPubKeyDigest");

          bool orgOaepPadding = false;
          // Private parameters are exported for RsaDecrypt, and false is passed as its OAEP flag.
          RSAParameters orgRsaParams = config.keysHiaCryp.RsaKeys.ExportParameters(true);
          aesAlg = new RijndaelManaged();
          // The IV is 16 zero bytes; only the key comes from the response.
          byte[] orgInitVector = new byte[16];
          aesAlg.IV = orgInitVector;
          aesAlg.Key = RsaDecrypt(encryptedKey, orgRsaParams, orgOaepPadding);
        }

        // The element indexer returns null for a missing child, so DataTransfer must be present
        // for the next line to work.
        XmlElement xeDataTransfer = xeBody["DataTransfer", ebicsNameSpace];
        XmlElement xe = xeDataTransfer["OrderData", ebicsNameSpace];
        if (xe == null)
          throw new Exception("Node <OrderData> not found.");

        if (resultLastSegment)
        { // Last Segment
          byte[] compressedOrderData = null;
          // Multi-segment case: the joined base64 text is spilled to a temp file and decoded by
          // streaming rather than in memory.
          if (resultSegmentNumber > 1)
          {
            orderDataBuffer.Append(xe.InnerText);

            if (String.IsNullOrWhiteSpace(theJobsTargetFilename))
              throw new Exception("'theJobsTargetFilename' is not defined.");
            FileInfo fiTargetFile = new FileInfo(theJobsTargetFilename);
            // Two fixed names in the target's directory: the first holds base64 text, the second
            // the decoded bytes, and both are deleted after use.
            string tempFileBase64Transform = Path.Combine(fiTargetFile.DirectoryName, "Temp~~1.Tmp");
            string tempFileRaw = Path.Combine(fiTargetFile.DirectoryName, "Temp~~2.Tmp");

            string srcFile = tempFileBase64Transform;
            using (StreamWriter s = new StreamWriter(srcFile, false))
            {
              try
              {
                // Inside this branch the segment number exceeds 1, so the accumulated buffer is
                // what gets written.
                s.Write(resultSegmentNumber == 1 ? xe.InnerText : orderDataBuffer.ToString());
                s.Close();
                s.Dispose();
              }
              catch (Exception x)
              {
                throw new Exception(string.Format("Cannot create temp file ({0})", srcFile), x);
              }
            }

            byte[] buffer = new byte[1024];
            using (Stream inStream = File.OpenRead(tempFileBase64Transform))
            using (Stream outStream = File.OpenWrite(tempFileRaw))
            using (CryptoStream base64Stream = new CryptoStream(outStream, new FromBase64Transform(), CryptoStreamMode.Write))
            {
              int bytesRead;
              // FromBase64Transform decodes each 1024-byte chunk as it passes into the second
              // file; disposing the CryptoStream flushes the final block.
              while ((bytesRead = inStream.Read(buffer, 0, buffer.Length)) != 0)
                base64Stream.Write(buffer, 0, bytesRead);
            }
            File.Delete(srcFile);

            fiTargetFile = new FileInfo(tempFileRaw);
            // The decoded file is read back into one array; a length above Int32.MaxValue makes
            // Convert.ToInt32 throw an OverflowException.
            byte[] byteArray = new byte[fiTargetFile.Length];
            using (Stream fsSource = File.OpenRead(tempFileRaw))
            {
              fsSource.Read(byteArray, 0, Convert.ToInt32(fiTargetFile.Length));
            }
            File.Delete(tempFileRaw);
            // Decryption runs once over the joined data, using the key and IV set by the first
            // segment.
            compressedOrderData = DecryptToBytesAes(byteArray, aesAlg.Key, aesAlg.IV);
          }
          else
          {
            // Unsegmented or single-segment case: the data is decoded in memory.
            byte[] byteArray = Convert.FromBase64String(xe.InnerText);
            compressedOrderData = DecryptToBytesAes(byteArray, aesAlg.Key, aesAlg.IV);
          }

          // "ByteArray" tells callers of GetResultDetails that the result is read through
          // GetResultOrderByteArray.
          resultOrderData = "ByteArray";
          resultOrderByteArray = ZlibStream.UncompressBuffer(compressedOrderData);
        }
        else if (resultSegmentNumber == 1)
        { // First Segment
          // A new buffer replaces any earlier text, with its capacity sized to this segment.
          orderDataBuffer = new StringBuilder(xe.InnerText.Length);
          orderDataBuffer.Clear();
          orderDataBuffer.Append(xe.InnerText);
          resultOrderData = string.Empty;
        }
        else
        { // other Segment
          // Relies on the buffer created by segment 1; middle segments only accumulate text and
          // report empty orderData.
          orderDataBuffer.Append(xe.InnerText);
          resultOrderData = string.Empty;
        }
      }
      else
      {
        resultOrderData = string.Empty;
      }

      return 0;
    }

    /// <summary>
    /// Copies the parsed state; orderData is empty except after a decoded last segment, when it is
    /// "ByteArray".
    /// </summary>
    public void GetResultDetails(out string headerReturnCode, out string headerReportText, out string bodyReturnCode, out string transactionId, out string transactionPhase, out int numSegments, out int segmentNumber, out bool isLastSegment, out string orderData)
    {
      headerReturnCode = resultHeaderReturnCode;
      headerReportText = resultHeaderReportText;
      bodyReturnCode = resultBodyReturnCode;
      transactionId = resultTransactionId;
      transactionPhase = resultTransactionPhase;
      numSegments = resultNumSegments;
      segmentNumber = resultSegmentNumber;
      isLastSegment = resultLastSegment;
      orderData = resultOrderData;
    }
    internal void SetTargetFile(string targetFilename)
    {
      theJobsTargetFilename = targetFilename;
    }
    #region BYTE_ARRAY
    /// <summary>
    /// resultOrderByteArray stays null until a last segment is decoded, so calling this or the
    /// zipped check earlier throws.
    /// </summary>
    internal int GetResultOrderByteArraySize()
    {
      return resultOrderByteArray.Length;
    }
    internal byte[] GetResultOrderByteArray()
    {
      return resultOrderByteArray;
    }
    internal bool IsResultOrderByteArrayZipped()
    {
      // True only when the array is longer than 2 bytes and begins with the characters 'P' and
      // 'K'.
      return (GetResultOrderByteArraySize() > 2 && resultOrderByteArray[0] == 'P' && resultOrderByteArray[1] == 'K');
    }
    #endregion // BYTE_ARRAY    
  }
}
