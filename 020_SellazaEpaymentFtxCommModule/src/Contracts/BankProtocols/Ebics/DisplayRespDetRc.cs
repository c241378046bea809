/*
 * Holds the details of one response segment: the transaction id, the data size, the segment's
 * number and the segment count, a last-segment flag, a return string and a parsed acknowledgement.
 * The constructor sets every field.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics
{
    internal struct DisplayRespDetRc
    {
        public string TransactionId;
        
        public int Datasize;
        public int SegmentNumber;
        public int NumSegments;
        
        public bool IsLastSegment;
        public string ReturnString;
        /// <summary>
        /// UbsAck is a class, so copies of this struct share the same acknowledgement instance.
        /// </summary>
        public UbsAck Ack;
        
        public DisplayRespDetRc(string transactionId, int datasize, int segmentNumber, int numSegments, bool isLastSegment, string returnString, UbsAck ack)
        {
            TransactionId = transactionId;
            Datasize = datasize;
            SegmentNumber = segmentNumber;
            NumSegments = numSegments;
            IsLastSegment = isLastSegment;
            ReturnString = returnString;
            Ack = ack;
        }
    }
}
