using System;
using System.Xml.Linq;
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics
{
    /// <summary>
    /// Represents an UBS sequence state in both directions.
    /// </summary>
    public class UbsAckState
    {
        /// <summary>
        /// The pre phase received count.
        /// </summary>
        private int preReceived;

        /// <summary>
        /// The pre phase expected count.
        /// </summary>
        private int preExpected;

        /// <summary>
        /// The pre phase detection time.
        /// </summary>
        private DateTime? preSince;

        /// <summary>
        /// The post phase received count.
        /// </summary>
        private int postReceived;

        /// <summary>
        /// The post phase expected count.
        /// </summary>
        private int postExpected;

        /// <summary>
        /// The post phase detection time.
        /// </summary>
        private DateTime? postSince;

        /// <summary>
        /// Sets the pre phase.
        /// </summary>
        /// <param name="preReceived">The received count.</param>
        /// <param name="preExpected">The expected count.</param>
        /// <param name="preSince">The detection time.</param>
        public UbsAckState(int preReceived, int preExpected, DateTime? preSince)
        {
            // Only the pre phase is set here; the post phase stays at zero counts with no
            // detection time until SetPastValues is called.
            this.preReceived = preReceived;
            this.preExpected = preExpected;
            // A null detection time leaves the field null, so the "detected" attribute is left out
            // of the XML.
            if (preSince != null)
            {
                this.preSince = preSince.Value;
            }
        }

        /// <summary>
        /// Sets the post phase.
        /// </summary>
        /// <param name="postReceived">The received count.</param>
        /// <param name="postExpected">The expected count.</param>
        /// <param name="postSince">The detection time.</param>
        public void SetPastValues(int postReceived, int postExpected, DateTime? postSince)
        {
            this.postReceived = postReceived;
            this.postExpected = postExpected;
            // A null argument does not clear a time set by an earlier call; the previous post
            // detection time stays.
            if (postSince != null)
            {
                this.postSince = postSince.Value;
            }
        }

        /// <summary>
        /// Gets the XML.
        /// </summary>
        /// <returns>The sequence state document as XML text.</returns>
        public string GetXmlInfo()
        {
            var preSeqState = new XElement("Sequence");
            // Counts are zero-padded to five digits, e.g. 42 becomes "00042"; values above 99999
            // are written with more digits.
            preSeqState.Add(new XAttribute("received", preReceived.ToString("00000")));
            preSeqState.Add(new XAttribute("expected", preExpected.ToString("00000")));
            if (preSince != null)
            {
                // The round-trip "o" format keeps the DateTime kind, so UTC and local times
                // serialize differently.
                preSeqState.Add(new XAttribute("detected", preSince.Value.ToString("o")));
            }
            var preState = new XElement("Pre", preSeqState);

            var postSeqState = new XElement("Sequence");
            postSeqState.Add(new XAttribute("received", postReceived.ToString("00000")));
            postSeqState.Add(new XAttribute("expected", postExpected.ToString("00000")));
            if (postSince != null)
            {
                postSeqState.Add(new XAttribute("detected", postSince.Value.ToString("o")));
            }
            var postState = new XElement("Post", postSeqState);

            // The Expected element repeats only the pre phase expected count, not the post phase
            // one.
            var doc = new XElement("SequenceDoc",
                new XElement("Expected",
                    new XElement("Sequence", new XAttribute("value", preExpected.ToString("00000")))),
                new XElement("States", preState, postState));

            // XDocument.ToString does not emit the declaration, so the returned text starts at
            // SequenceDoc.
            return new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), doc).ToString();
        }
    }
}
