// Stand-in for the ELM 2.0 salary declaration distributor (schema sd/20051002), which can't be
// reached from here: a SOAP 1.1 document/literal server on 127.0.0.1 for the operations that
// welmelix (014) calls: Ping, CheckInteroperability, DeclareSalaryDeferred and
// GetStatusFromDeferredDeclaration. It holds the distributor's certificate and private key: it
// works down each request's wsse:Security header (WS-Security 1.0: timestamp, binary security
// tokens, an encrypted key for its certificate, whose body it decrypts, XML signatures, which it
// checks against the token they name), requires every operation but Ping to come with a signed
// body, and signs the body and timestamp of each answer that isn't a fault. It keeps each
// declaration it is sent as a job, checks it for plausibility (each total against the salaries
// that refer to its institution, each institution reference against the customer
// identifications, each domain of the job against what the declaration holds) and answers the
// status of a job from what it kept. Faults carry a SalaryDeclarationFault. It checks no
// certificate's trust chain and doesn't validate requests against the schema.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;

namespace Elm.StandIn
{
    public class Elm20Distributor : IDisposable
    {
        public const string Sd = "http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration";
        public const string Container = Sd + "Container";
        public const string ServiceTypes = Sd + "ServiceTypes";
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const string Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const string X509v3 = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";

        // Per domain: the job's element, the totals, the total, the salaries, the salary added up.
        private static readonly string[][] Totals =
        {
            new[] { "AHV-AVS", "AHV-AVS-Totals", "Total-AHV-AVS-Incomes", "AHV-AVS-Salary", "AHV-AVS-Income" },
            new[] { "AHV-AVS", "AHV-AVS-Totals", "Total-ALV-AC-Incomes", "AHV-AVS-Salary", "ALV-AC-Income" },
            new[] { "UVG-LAA", "UVG-LAA-Totals", "UVG-LAA-MasterTotal", "UVG-LAA-Salary", "UVG-LAA-ContributorySalary" },
            new[] { "UVGZ-LAAC", "UVGZ-LAAC-Totals", "UVGZ-LAAC-MasterTotal", "UVGZ-LAAC-Salary", "UVGZ-LAAC-ContributorySalary" },
            new[] { "KTG-AMC", "KTG-AMC-Totals", "KTG-AMC-MasterTotal", "KTG-AMC-Salary", "KTG-AMC-ContributorySalary" },
            new[] { "FAK-CAF", "FAK-CAF-FLG-LFA-Totals", "Total-FAK-CAF-ContributorySalary", "FAK-CAF-Salary", "FAK-CAF-ContributorySalary" },
        };

        /// <summary>
        /// One declaration the distributor was sent, with what it found in it.
        /// </summary>
        public class Job
        {
            public string JobKey;
            public string MonitoringID;
            public string ResponseID;
            public DateTime Received;
            public XmlElement Declaration;
            public string SubstitutedResponseID;
            public List<string> Errors = new List<string>();
        }

        private readonly X509Certificate2 certificate;
        private readonly RSA privateKey;
        private readonly HttpListener listener = new HttpListener();
        private Thread thread;

        /// <summary>
        /// The declarations received, by job key; lock it to read it while the server runs.
        /// </summary>
        public readonly Dictionary<string, Job> Jobs = new Dictionary<string, Job>();

        public string Url { get; private set; }

        /// <param name="certificate">The distributor's certificate with its private key.</param>
        public Elm20Distributor(X509Certificate2 certificate, int port = 0)
        {
            this.certificate = certificate;
            privateKey = (RSA)certificate.PrivateKey;
            if (port == 0)
            {
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/SalaryDeclaration/20051002";
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/SalaryDeclaration/");
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "Elm20Distributor" };
            thread.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Handle(context);
            }
        }

        private class Fault : Exception
        {
            public readonly string Code;

            public Fault(string code, string message)
                : base(message)
            {
                Code = code;
            }
        }

        private void Handle(HttpListenerContext context)
        {
            XmlDocument answer;
            int status = 200;
            try
            {
                if (context.Request.HttpMethod != "POST")
                    throw new Fault("NOT_accepted", "Only SOAP requests are served here.");
                XmlDocument request = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
                request.Load(context.Request.InputStream);
                answer = Answer(request);
            }
            catch (Fault fault)
            {
                status = 500;
                answer = FaultEnvelope(fault.Code, fault.Message);
            }
            catch (Exception e)
            {
                status = 500;
                answer = FaultEnvelope("NOT_accepted", e.Message);
            }
            byte[] data = Encoding.UTF8.GetBytes(answer.OuterXml);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        private XmlDocument Answer(XmlDocument request)
        {
            XmlElement body = request.DocumentElement?["Body", Soap];
            if (request.DocumentElement?.LocalName != "Envelope" || body == null)
                throw new Fault("NOT_valid", "The request is no SOAP 1.1 envelope.");
            bool bodySigned = ProcessSecurity(request, body);
            XmlElement call = body.ChildNodes.OfType<XmlElement>().FirstOrDefault();
            if (call == null || call.NamespaceURI != ServiceTypes)
                throw new Fault("NOT_valid", "The body holds no ELM 2.0 operation.");
            if (call.LocalName != "Ping" && !bodySigned)
                throw new Fault("NOT_accepted", "The request body is not signed.");

            XmlDocument response = new XmlDocument();
            XmlElement result = response.CreateElement(call.LocalName + "Response", ServiceTypes);
            response.AppendChild(result);
            switch (call.LocalName)
            {
                case "Ping":
                    Add(result, ServiceTypes, "Echo", Text(call, ServiceTypes, "Echo"));
                    break;
                case "CheckInteroperability":
                    CheckInteroperability(call, result);
                    break;
                case "DeclareSalaryDeferred":
                    Job job = Declare(call);
                    AddResponseContext(result, job.ResponseID);
                    Add(result, Container, "JobKey", job.JobKey);
                    break;
                case "GetStatusFromDeferredDeclaration":
                    Status(call, result);
                    break;
                default:
                    throw new Fault("NOT_valid", "Unknown operation " + call.LocalName + ".");
            }
            return SignedEnvelope(result);
        }

        private static void CheckInteroperability(XmlElement call, XmlElement result)
        {
            if (string.IsNullOrEmpty(Text(call, ServiceTypes, "MonitoringID")))
                throw new Fault("NOT_accepted", "The MonitoringID is missing.");
            string umlauts = Text(call, ServiceTypes, "UmlautString") ?? "";
            decimal first = XmlConvert.ToDecimal(Text(call, ServiceTypes, "FirstOperand"));
            decimal second = XmlConvert.ToDecimal(Text(call, ServiceTypes, "SecondOperand"));
            // Correct: upper case as sent, with letters beyond ASCII that came through unharmed.
            bool umlautsCorrect = umlauts == umlauts.ToUpperInvariant() && umlauts.Any(c => c > 127 && char.IsLetter(c)) && umlauts.IndexOf('\uFFFD') < 0;
            Add(result, ServiceTypes, "UmlautStringIsCorrect", XmlConvert.ToString(umlautsCorrect));
            Add(result, ServiceTypes, "UmlautString", umlauts);
            Add(result, ServiceTypes, "SystemDateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Local));
            // The first operand is an amount of money: it is correct with at most two decimals.
            Add(result, ServiceTypes, "FirstOperandIsCorrect", XmlConvert.ToString(decimal.Round(first, 2) == first));
            Add(result, ServiceTypes, "AdditionResult", XmlConvert.ToString(first + second));
            Add(result, ServiceTypes, "SubtractionResult", XmlConvert.ToString(first - second));
        }

        private Job Declare(XmlElement call)
        {
            string monitoringID = Text(call["RequestContext", Container], Container, "MonitoringID");
            XmlElement declaration = call["SalaryDeclaration", Container];
            if (string.IsNullOrEmpty(monitoringID))
                throw new Fault("NOT_valid", "The request context has no MonitoringID.");
            if (declaration == null || call["Job", Container] == null)
                throw new Fault("NOT_valid", "The request holds no job or no salary declaration.");
            Job job = new Job
            {
                JobKey = Guid.NewGuid().ToString("N"),
                MonitoringID = monitoringID,
                ResponseID = Guid.NewGuid().ToString(),
                Received = DateTime.Now,
                Declaration = declaration,
                SubstitutedResponseID = Text(call["Substitution", Container], Container, "ResponseID"),
            };
            job.Errors.AddRange(Check(call["Job", Container], declaration));
            lock (Jobs)
                Jobs.Add(job.JobKey, job);
            return job;
        }

        private void Status(XmlElement call, XmlElement result)
        {
            string monitoringID = Text(call["RequestContext", Container], Container, "MonitoringID");
            string jobKey = Text(call, Container, "JobKey") ?? "";
            Job job;
            lock (Jobs)
                Jobs.TryGetValue(jobKey.Trim(), out job);
            if (job == null || job.MonitoringID != monitoringID)
                throw new Fault("NOT_accepted", "No job " + jobKey + " was declared under MonitoringID " + monitoringID + ".");
            AddResponseContext(result, job.ResponseID);
            XmlElement state = Add(result, Container, "PlausibilityState", null);
            Add(state, Container, "Plausible", XmlConvert.ToString(job.Errors.Count == 0));
            foreach (string error in job.Errors)
                Add(Add(state, Container, "Error", null), Container, "Description", error);
            Add(result, Container, "JobFinished", "true");
        }

        /// <summary>
        /// What is implausible in a declaration; nothing when it holds together.
        /// </summary>
        private static IEnumerable<string> Check(XmlElement job, XmlElement declaration)
        {
            XmlElement company = declaration["Company", Sd];
            XmlElement identification = company?["CustomerIdentification", Sd];
            XmlElement[] persons = Elements(company?["Staff", Sd], "Person").ToArray();
            HashSet<string> institutions = new HashSet<string>(Descendants(identification).Select(e => e.GetAttribute("institutionID")).Where(id => id.Length > 0));

            foreach (XmlElement asked in job.ChildNodes.OfType<XmlElement>())
            {
                string domain = asked.LocalName;
                bool held = domain == "Tax" ? persons.Any(p => p["TaxSalaries", Sd] != null)
                    : domain == "Statistic" ? persons.Any(p => p["StatisticSalary", Sd] != null)
                    : identification?[domain, Sd] != null;
                if (!held)
                    yield return "The job asks for " + domain + ", which the declaration doesn't hold.";
            }
            foreach (XmlElement element in Descendants(company))
            {
                string reference = element.GetAttribute("institutionIDRef");
                if (reference.Length > 0 && !institutions.Contains(reference))
                    yield return element.LocalName + " refers to institution " + reference + ", which the customer identification doesn't name.";
            }
            foreach (string[] domain in Totals)
            {
                foreach (XmlElement totals in Elements(company?["SalaryTotals", Sd], domain[1]))
                {
                    string institution = totals.GetAttribute("institutionIDRef");
                    decimal total = Amount(totals[domain[2], Sd]);
                    decimal sum = persons.SelectMany(p => Elements(p, domain[3]))
                        .Where(s => !s.HasAttribute("institutionIDRef") || s.GetAttribute("institutionIDRef") == institution)
                        .Sum(s => Amount(s[domain[4], Sd]));
                    if (sum != total)
                        yield return domain[2] + " of " + institution + " is " + total.ToString(CultureInfo.InvariantCulture) + ", the salaries add up to " + sum.ToString(CultureInfo.InvariantCulture) + ".";
                }
            }
        }

        /// <summary>
        /// Works down the request's security header: the timestamp, the tokens, the encrypted key
        /// (whose parts it decrypts) and the signatures (which it checks). Tells whether a
        /// signature that holds covers the body.
        /// </summary>
        private bool ProcessSecurity(XmlDocument request, XmlElement body)
        {
            XmlElement security = request.DocumentElement["Header", Soap]?["Security", Wsse];
            bool bodySigned = false;
            if (security == null)
                return false;
            foreach (XmlElement element in security.ChildNodes.OfType<XmlElement>().ToList())
            {
                if (element.LocalName == "Timestamp" && element.NamespaceURI == Wsu)
                {
                    string expires = Text(element, Wsu, "Expires");
                    if (expires != null && XmlConvert.ToDateTime(expires, XmlDateTimeSerializationMode.Utc) < DateTime.UtcNow)
                        throw new Fault("NOT_accepted", "The request expired at " + expires + ".");
                }
                else if (element.LocalName == "EncryptedKey")
                {
                    EncryptedKey key = new EncryptedKey();
                    key.LoadXml(element);
                    string identifier = element.GetElementsByTagName("KeyIdentifier", Wsse).OfType<XmlElement>().FirstOrDefault()?.InnerText.Trim();
                    if (identifier != Convert.ToBase64String(SubjectKeyIdentifier(certificate)))
                        throw new Fault("NOT_accepted", "The request is encrypted for another certificate.");
                    byte[] sessionKey = EncryptedXml.DecryptKey(key.CipherData.CipherValue, privateKey, key.EncryptionMethod.KeyAlgorithm == EncryptedXml.XmlEncRSAOAEPUrl);
                    foreach (EncryptedReference reference in key.ReferenceList)
                    {
                        XmlElement encrypted = FindById(request, reference.Uri.TrimStart('#'));
                        System.Security.Cryptography.Xml.EncryptedData data = new System.Security.Cryptography.Xml.EncryptedData();
                        data.LoadXml(encrypted);
                        SymmetricAlgorithm algorithm = data.EncryptionMethod.KeyAlgorithm == EncryptedXml.XmlEncTripleDESUrl ? (SymmetricAlgorithm)TripleDES.Create() : Aes.Create();
                        algorithm.Key = sessionKey;
                        new EncryptedXml(request).ReplaceData(encrypted, new EncryptedXml().DecryptData(data, algorithm));
                    }
                }
                else if (element.LocalName == "Signature" && element.NamespaceURI == SignedXml.XmlDsigNamespaceUrl)
                {
                    IdSignedXml signed = new IdSignedXml(request);
                    signed.LoadXml(element);
                    string tokenId = element.GetElementsByTagName("Reference", Wsse).OfType<XmlElement>().FirstOrDefault()?.GetAttribute("URI").TrimStart('#');
                    XmlElement token = tokenId == null ? null : FindById(request, tokenId);
                    if (token == null)
                        throw new Fault("NOT_accepted", "The signature names no binary security token of the request.");
                    X509Certificate2 signer = new X509Certificate2(Convert.FromBase64String(token.InnerText));
                    if (!signed.CheckSignature(signer.PublicKey.Key))
                        throw new Fault("NOT_accepted", "The signature of the request does not hold.");
                    string bodyId = body.GetAttribute("Id", Wsu);
                    bodySigned |= signed.SignedInfo.References.OfType<Reference>().Any(r => bodyId.Length > 0 && r.Uri == "#" + bodyId);
                }
            }
            return bodySigned;
        }

        /// <summary>
        /// An envelope around the result, its body and timestamp signed with the distributor's key.
        /// </summary>
        private XmlDocument SignedEnvelope(XmlElement result)
        {
            XmlDocument envelope = new XmlDocument { PreserveWhitespace = true };
            XmlElement root = (XmlElement)envelope.AppendChild(envelope.CreateElement("soap", "Envelope", Soap));
            XmlElement security = (XmlElement)root.AppendChild(envelope.CreateElement("soap", "Header", Soap)).AppendChild(envelope.CreateElement("wsse", "Security", Wsse));
            XmlAttribute mustUnderstand = envelope.CreateAttribute("soap", "mustUnderstand", Soap);
            mustUnderstand.Value = "1";
            security.Attributes.Append(mustUnderstand);
            XmlElement timestamp = (XmlElement)security.AppendChild(envelope.CreateElement("wsu", "Timestamp", Wsu));
            Add(timestamp, Wsu, "Created", XmlConvert.ToString(DateTime.UtcNow, "yyyy-MM-ddTHH:mm:ssZ"));
            Add(timestamp, Wsu, "Expires", XmlConvert.ToString(DateTime.UtcNow.AddSeconds(300), "yyyy-MM-ddTHH:mm:ssZ"));
            XmlElement token = (XmlElement)security.AppendChild(envelope.CreateElement("wsse", "BinarySecurityToken", Wsse));
            token.SetAttribute("ValueType", X509v3);
            token.SetAttribute("EncodingType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary");
            token.InnerText = Convert.ToBase64String(certificate.RawData);
            XmlElement body = (XmlElement)root.AppendChild(envelope.CreateElement("soap", "Body", Soap));
            body.AppendChild(envelope.ImportNode(result, true));

            IdSignedXml signed = new IdSignedXml(envelope) { SigningKey = privateKey };
            signed.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            foreach (XmlElement target in new[] { body, timestamp })
            {
                Reference reference = new Reference("#" + SetId(target, target.LocalName));
                reference.AddTransform(new XmlDsigExcC14NTransform());
                signed.AddReference(reference);
            }
            XmlElement tokenReference = envelope.CreateElement("wsse", "SecurityTokenReference", Wsse);
            XmlElement uri = (XmlElement)tokenReference.AppendChild(envelope.CreateElement("wsse", "Reference", Wsse));
            uri.SetAttribute("URI", "#" + SetId(token, "SecurityToken"));
            uri.SetAttribute("ValueType", X509v3);
            signed.KeyInfo = new KeyInfo();
            signed.KeyInfo.AddClause(new KeyInfoNode(tokenReference));
            signed.ComputeSignature();
            security.AppendChild(envelope.ImportNode(signed.GetXml(), true));
            return envelope;
        }

        private static XmlDocument FaultEnvelope(string code, string message)
        {
            XmlDocument envelope = new XmlDocument();
            XmlElement body = (XmlElement)envelope.AppendChild(envelope.CreateElement("soap", "Envelope", Soap)).AppendChild(envelope.CreateElement("soap", "Body", Soap));
            XmlElement fault = Add(body, Soap, "Fault", null);
            fault.AppendChild(envelope.CreateElement("faultcode")).InnerText = "soap:Client";
            fault.AppendChild(envelope.CreateElement("faultstring")).InnerText = message;
            XmlElement detail = (XmlElement)fault.AppendChild(envelope.CreateElement("detail"));
            XmlElement state = Add(Add(detail, ServiceTypes, "SalaryDeclarationFault", null), ServiceTypes, "FaultState", null);
            Add(state, Container, "Code", code);
            Add(Add(state, Container, "Error", null), Container, "Description", message);
            return envelope;
        }

        private static void AddResponseContext(XmlElement result, string responseID)
        {
            Add(Add(result, Container, "ResponseContext", null), Container, "ResponseID", responseID);
        }

        private static XmlElement Add(XmlElement parent, string ns, string name, string text)
        {
            XmlElement element = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(ns == Soap ? "soap" : ns == Wsu ? "wsu" : "", name, ns));
            if (text != null)
                element.InnerText = text;
            return element;
        }

        private static string Text(XmlElement parent, string ns, string name)
        {
            return parent?[name, ns]?.InnerText;
        }

        private static IEnumerable<XmlElement> Elements(XmlElement parent, string name)
        {
            return parent == null ? Enumerable.Empty<XmlElement>() : parent.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == name && e.NamespaceURI == Sd);
        }

        private static IEnumerable<XmlElement> Descendants(XmlElement parent)
        {
            return parent == null ? Enumerable.Empty<XmlElement>() : parent.GetElementsByTagName("*").OfType<XmlElement>();
        }

        private static decimal Amount(XmlElement element)
        {
            return element == null ? 0 : XmlConvert.ToDecimal(element.InnerText.Trim());
        }

        private static string SetId(XmlElement element, string prefix)
        {
            string id = prefix + "-" + Guid.NewGuid();
            XmlAttribute attribute = element.OwnerDocument.CreateAttribute("wsu", "Id", Wsu);
            attribute.Value = id;
            element.Attributes.Append(attribute);
            return id;
        }

        private static XmlElement FindById(XmlDocument document, string id)
        {
            return document.GetElementsByTagName("*").OfType<XmlElement>().FirstOrDefault(e => e.GetAttribute("Id", Wsu) == id || e.GetAttribute("Id") == id);
        }

        private static byte[] SubjectKeyIdentifier(X509Certificate2 certificate)
        {
            X509SubjectKeyIdentifierExtension ski = certificate.Extensions.OfType<X509SubjectKeyIdentifierExtension>().FirstOrDefault();
            if (ski == null)
                using (SHA1 sha1 = SHA1.Create())
                    return sha1.ComputeHash(certificate.GetPublicKey());
            return Enumerable.Range(0, ski.SubjectKeyIdentifier.Length / 2).Select(i => Convert.ToByte(ski.SubjectKeyIdentifier.Substring(2 * i, 2), 16)).ToArray();
        }

        /// <summary>
        /// SignedXml that finds the elements a reference names by their wsu:Id.
        /// </summary>
        private class IdSignedXml : SignedXml
        {
            public IdSignedXml(XmlDocument document)
                : base(document)
            {
            }

            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                return FindById(document, idValue) ?? base.GetIdElement(document, idValue);
            }
        }
    }
}
