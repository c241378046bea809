/*
 * Covers three static helpers. XmlUtil serializes objects to ISO-8859-1 XML and reads node and
 * attribute values back with fallbacks. BatchLogUtil sets a batch log's state, builds detail text
 * and reads the advice type code from an item's parameter XML. StringUtil cuts text between
 * markers and groups challenge codes. BatchLogUtilTests uses a test folder and FtxIntraFake to see
 * what is logged when the save fails.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Xunit;

namespace Sellaza.Epayment.Ftx.CommModule.Tests
{
    public class XmlUtilTests
    {
        /// <summary>
        /// Serializable type for the round trip. XmlRoot fixes the element name, so a document with
        /// another root fails to deserialize.
        /// </summary>
        [XmlRoot("Req")]
        public class Req
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void RequestsSerializeToLatin1AndBack()
        {
            var xml = XmlUtil.Serialize(new Req { Name = "Zürich", Count = 3 });

            // The declaration names iso-8859-1 (in either case), and the ü still reads back
            // unchanged.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>", xml, StringComparison.OrdinalIgnoreCase);
            Assert.EndsWith("</Req>", xml);
            var back = XmlUtil.Deserialize<Req>(xml, "", "");
            Assert.Equal("Zürich", back.Name);
            Assert.Equal(3, back.Count);
            Assert.Equal("Zürich", XmlUtil.GetFirstOrDefaultNodeValue(xml, "Name", null));
            // A missing node yields an empty string, not null and not an exception.
            Assert.Equal(string.Empty, XmlUtil.GetFirstOrDefaultNodeValue(xml, "Nope", null));
            Assert.Throws<InvalidOperationException>(() => XmlUtil.Deserialize<Req>("<Other/>", "", ""));
        }

        [Fact]
        public void ParametersFallBackToTheDefault()
        {
            const string p = "<P><acceptseq value=\"y\"/><first940dld value=\"\"/><x><belanztype value=\"2\"/></x></P>";

            Assert.Equal("y", XmlUtil.GetAttributeValue(p, "acceptseq", "value", "n"));
            // An empty attribute counts as missing and gives the default, and belanztype is found
            // even though it is nested inside x.
            Assert.Equal("30", XmlUtil.GetAttributeValue(p, "first940dld", "value", "30"));
            Assert.Equal("0", XmlUtil.GetAttributeValue(p, "belanztype", "value", "0"));
            Assert.Equal("d", XmlUtil.GetAttributeValue(p, "acceptseq", "other", "d"));
            // Blank input gives the default, but malformed XML throws XmlException.
            Assert.Equal("d", XmlUtil.GetAttributeValue(" ", "acceptseq", "value", "d"));
            Assert.Throws<XmlException>(() => XmlUtil.GetAttributeValue("<P>", "acceptseq", "value", "d"));
        }
    }

    public class BatchLogUtilTests : IDisposable
    {
        private readonly TestFolder _folder = new TestFolder();

        public void Dispose()
        {
            _folder.Dispose();
        }

        [Fact]
        public async Task StateIsSetEvenWhenTheSaveFails()
        {
            var intra = new FtxIntraFake().On("SaveBatchLog", a => { throw new TimeoutException(); });
            var batchLog = new BatchLogDTO { State = ExecStateDTO.New };

            // The state is set on the DTO and logged before SaveBatchLog is called. A failing save
            // therefore leaves Failed in place, and its exception reaches the caller.
            await Assert.ThrowsAsync<TimeoutException>(() => BatchLogUtil.SetBatchLogDTOStateTask(LogType.LogByBatchLogId, ExecStateDTO.Failed, batchLog, intra.Service, _folder.Log));

            Assert.Equal(ExecStateDTO.Failed, batchLog.State);
            Assert.Contains("Call FtxIntraService.SaveBatchLog: State = \"Failed\"", System.IO.File.ReadAllText(_folder.PathOf("batch.log")));
        }

        [Fact]
        public void DetailInfoAndAdviceCodeRules()
        {
            // The detail info holds a format text with placeholders and each argument in a
            // numbered P element wrapped in CDATA, in order.
            var info = BatchLogUtil.GetDetailInfo(99, "Zeitüberschreitung");
            Assert.Contains("Code: {0} ({1})", info);
            Assert.Contains("<P0><![CDATA[99]]></P0><P1><![CDATA[Zeitüberschreitung]]></P1>", info);

            Assert.Equal(2, BatchLogUtil.GetAdviceTypeCode(new BatchLogItemDTO { Parameter = "<P><belanztype value=\"2\"/></P>" }));
            // A belanztype that is not a number, or no parameter at all, gives advice type 0.
            Assert.Equal(0, BatchLogUtil.GetAdviceTypeCode(new BatchLogItemDTO { Parameter = "<P><belanztype value=\"zwei\"/></P>" }));
            Assert.Equal(0, BatchLogUtil.GetAdviceTypeCode(new BatchLogItemDTO()));
        }
    }

    public class StringUtilTests
    {
        [Fact]
        public void SubStringBetweenMarkersOrNull()
        {
            Assert.Equal("xy", StringUtil.ExtractSubString("a[xy]b", "[", "]"));
            // The start index 5 is past the first pair, so the second pair's content is returned.
            Assert.Equal("z", StringUtil.ExtractSubString("a[xy]b[z]", "[", "]", 5));
            Assert.Null(StringUtil.ExtractSubString("axy]b", "[", "]"));
            Assert.Null(StringUtil.ExtractSubString("a[xyb", "[", "]"));
            // The end marker is searched only after the start marker; here it occurs only inside
            // it, so the result is null.
            Assert.Null(StringUtil.ExtractSubString("<a>", "<a>", "a>"));
        }

        [Fact]
        public void LongChallengeCodesAreGroupedFromTheEnd()
        {
            // Digits are grouped in threes from the right, so 12345678 becomes 12 345 678.
            Assert.Equal("12 345 678", StringUtil.FormatLongChallengeCode("12345678"));
            Assert.Equal("123 456", StringUtil.FormatLongChallengeCode("123456"));
            // Five digits stay as they are, while six are split into 123 456.
            Assert.Equal("12345", StringUtil.FormatLongChallengeCode("12345"));
        }
    }
}
