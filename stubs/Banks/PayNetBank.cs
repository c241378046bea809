// Stand-in for the PayNet document exchange service (DWS: SOAP 1.1 over HTTPS, namespace
// http://www.sap.com/DXPPShipmentExchange) that 020's PayNet job calls through PayNetClient at
// https://<[PayNet] UserPasswordUrl of isclnt.config.txt>. Each request carries an Authorization (user
// name, as the job sends it "<contract>_PM", and password), checked against users.txt: an unknown user
// gets the fault 2300, a wrong password 2150.
// - getShipmentList: the user's shipments, paged by fromEntry/maxEntries, filtered by FromDate/ToDate
//   and the ShipmentStates asked for: the documents seeded in inbox/<user>/ (Submitted until their
//   receipt is confirmed, then ArrivedAtDestination) and those the user delivered (ReadyForSending).
// - getShipmentContent: the content of one shipment (fault 2500 for an unknown one);
//   confirmShipmentReceipt marks it fetched.
// - takeShipment: keeps the delivered document under received/ (fault 2400 when it is empty, 2410 when
//   an XML document does not parse).
// Seed folder: users.txt (user;password), inbox/<user>/<shipment id>.<extension>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Banks.StandIn {
    public sealed class PayNetBank : BankServer {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Ns = "http://www.sap.com/DXPPShipmentExchange";
        static readonly XNamespace Types = "http://www.sap.com/DXPPTypes";

        sealed class Shipment {
            public string Id;
            public string User;
            public string Name;
            public string Extension;
            public DateTime Date;
            public byte[] Content;
            public string State;
        }

        readonly object oLock = new object();
        readonly HashSet<string> oFetched = new HashSet<string>();
        readonly List<Shipment> oDelivered = new List<Shipment>();

        public PayNetBank(string cFolder) : base(cFolder) {
        }

        sealed class Fault : Exception {
            public readonly int Code;

            public Fault(int nCode, string cMessage) : base(cMessage) {
                Code = nCode;
            }
        }

        protected override BankResponse Handle(BankRequest oRequest) {
            XElement oMessage;
            try {
                oMessage = XDocument.Parse(oRequest.Text).Root.Element(Soap + "Body").Elements().First();
            } catch (Exception e) {
                // A request whose XML or SOAP body cannot be read is answered here with HTTP 400
                // and the parser's message as plain text; the SOAP 1.1 HTTP binding instead
                // answers errors in processing a request with HTTP 500 and a SOAP Fault.
                return BankResponse.Of(e.Message, nStatus: 400);
            }
            try {
                string cUser = Authorize(oMessage.Element(Types + "Authorization"));
                switch (oMessage.Name.LocalName) {
                    case "ShipmentListMsg":
                        return Envelope(List(cUser, oMessage));
                    case "ShipmentContentMsg":
                        return Envelope(new XElement(Ns + "ShipmentContentMsgReply",
                            new XElement(Types + "Content", Convert.ToBase64String(Find(cUser, (string)oMessage.Element(Ns + "ShipmentID")).Content))));
                    case "ShipmentConfirmationMsg":
                        var oShipment = Find(cUser, (string)oMessage.Element(Ns + "ShipmentID"));
                        lock (oLock) {
                            oFetched.Add(oShipment.Id);
                        }
                        return BankResponse.Of(string.Empty, nStatus: 202);
                    case "ShipmentDeliveryMsg":
                        Deliver(cUser, Convert.FromBase64String((string)oMessage.Element(Types + "Content") ?? string.Empty));
                        return Envelope(new XElement(Ns + "ShipmentDeliveryMsgReply"));
                    case "PingMsg":
                        return Envelope(new XElement(Ns + "PingMsgReply"));
                    default:
                        throw new Fault(2000, "Unknown operation " + oMessage.Name.LocalName);
                }
            } catch (Fault e) {
                var oFault = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", e.Message),
                    new XElement("detail", new XElement(Ns + "FaultMsg", new XElement(Ns + "ErrorCode", e.Code), new XElement(Ns + "ErrorMessage", e.Message))));
                var oAnswer = Envelope(oFault);
                oAnswer.Status = 500;
                return oAnswer;
            }
        }

        static BankResponse Envelope(XElement oBody) {
            var oEnvelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName), new XElement(Soap + "Body", oBody));
            return BankResponse.Of(oEnvelope.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
        }

        string Authorize(XElement oAuthorization) {
            string cUser = oAuthorization == null ? null : (string)oAuthorization.Element(Types + "UserName");
            var aUser = Table("users.txt").FirstOrDefault(a => a[0] == cUser);
            if (aUser == null) {
                throw new Fault(2300, "Unknown participant " + cUser + ".");
            }
            if (aUser[1] != (string)oAuthorization.Element(Types + "Password")) {
                throw new Fault(2150, "Authentication failed: wrong password for " + cUser + ".");
            }
            return cUser;
        }

        List<Shipment> Shipments(string cUser) {
            var oList = Files(Path.Combine("inbox", cUser)).Select(c => new Shipment {
                Id = Path.GetFileNameWithoutExtension(c), User = cUser, Name = Path.GetFileNameWithoutExtension(c), Extension = Path.GetExtension(c).TrimStart('.'),
                Date = File.GetLastWriteTime(c), Content = File.ReadAllBytes(c),
            }).ToList();
            lock (oLock) {
                foreach (var oShipment in oList) {
                    oShipment.State = oFetched.Contains(oShipment.Id) ? "ArrivedAtDestination" : "Submitted";
                }
                oList.AddRange(oDelivered.Where(s => s.User == cUser));
            }
            return oList;
        }

        Shipment Find(string cUser, string cId) {
            var oShipment = Shipments(cUser).FirstOrDefault(s => s.Id == cId);
            if (oShipment == null) {
                throw new Fault(2500, "Shipment " + cId + " not found.");
            }
            return oShipment;
        }

        XElement List(string cUser, XElement oRequest) {
            var aStates = oRequest.Descendants(Types + "ShipmentState").Select(e => e.Value).ToList();
            DateTime dFrom = (DateTime?)oRequest.Element(Ns + "FromDate") ?? DateTime.MinValue, dTo = (DateTime?)oRequest.Element(Ns + "ToDate") ?? DateTime.MaxValue;
            int nFrom = (int?)oRequest.Attribute("fromEntry") ?? 1, nMax = (int?)oRequest.Attribute("maxEntries") ?? 100;
            var aPage = Shipments(cUser).Where(s => s.Date >= dFrom && s.Date <= dTo && (aStates.Count == 0 || aStates.Contains(s.State)))
                .Skip(Math.Max(nFrom, 1) - 1).Take(nMax).ToList();
            return new XElement(Ns + "ShipmentListMsgReply", new XAttribute("entriesFound", aPage.Count), aPage.Select(s => new XElement(Ns + "Shipment",
                new XElement(Ns + "ShipmentID", s.Id), new XElement(Types + "DocumentIdentifier", new XElement(Types + "Name", s.Name), new XElement(Types + "Type", "Bill"),
                    new XElement(Types + "Format", s.Extension.ToUpperInvariant()), new XElement(Types + "Version", "1.0"), new XElement(Types + "Extension", s.Extension),
                    new XElement(Types + "Category", s.State == "ReadyForSending" ? "Outgoing" : "Incoming")))));
        }

        void Deliver(string cUser, byte[] aContent) {
            if (aContent.Length == 0) {
                throw new Fault(2400, "The shipment is empty.");
            }
            bool bXml = aContent[0] == '<' || (aContent.Length > 3 && aContent[0] == 0xEF && aContent[3] == '<');
            if (bXml) {
                try {
                    XDocument.Load(new MemoryStream(aContent));
                } catch (XmlException e) {
                    throw new Fault(2410, "The XML document does not parse: " + e.Message);
                }
            }
            lock (oLock) {
                var oShipment = new Shipment {
                    Id = "OUT-" + (oDelivered.Count + 1).ToString("00000"), User = cUser, Extension = bXml ? "xml" : "pdf", Date = DateTime.Now, Content = aContent, State = "ReadyForSending",
                };
                oShipment.Name = oShipment.Id;
                oDelivered.Add(oShipment);
                Keep(oShipment.Id + "." + oShipment.Extension, aContent);
            }
        }
    }
}
