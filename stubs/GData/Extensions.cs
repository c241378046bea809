// Stand-in for Google's GData .NET client library (namespace Google.GData.Extensions), which no
// registry serves: the gd: elements of an event that 004_CalGoogleTordeNex sets.
using System;
using System.Xml;
using System.Xml.Linq;
using Google.GData.Client;

namespace Google.GData.Extensions
{
    /// <summary>gd:where, the place of an event.</summary>
    public class Where : IExtensionElementFactory
    {
        public string ValueString { get; set; } = string.Empty;

        public XElement ToXml()
        {
            return new XElement(AtomEntry.GData + "where", new XAttribute("valueString", ValueString ?? string.Empty));
        }
    }

    /// <summary>gd:when, the start and end of an event.</summary>
    public class When : IExtensionElementFactory
    {
        public When(DateTime start, DateTime end)
        {
            StartTime = start;
            EndTime = end;
        }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public XElement ToXml()
        {
            return new XElement(AtomEntry.GData + "when",
                new XAttribute("startTime", XmlConvert.ToString(StartTime, XmlDateTimeSerializationMode.RoundtripKind)),
                new XAttribute("endTime", XmlConvert.ToString(EndTime, XmlDateTimeSerializationMode.RoundtripKind)));
        }
    }

    /// <summary>gd:extendedProperty, a name and value that the calling program attaches to an entry.</summary>
    public class ExtendedProperty : IExtensionElementFactory
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public XElement ToXml()
        {
            return new XElement(AtomEntry.GData + "extendedProperty",
                new XAttribute("name", Name ?? string.Empty), new XAttribute("value", Value ?? string.Empty));
        }
    }
}
