// Stand-in for the ELM 3.0 (sd/20090803) side of the Swissdec salary declaration distributor that
// QuaroLor's ELM 3.0 Transmitter (010) talks to through WCF message security with mutual
// certificates. Ping answers in the clear with the distributor's clock. Every other operation must
// come signed and with its body encrypted for the distributor's certificate; the distributor opens
// it, checks the signature with the client's token and answers signed and encrypted for that client
// (Mono's WCF client refuses an unsigned reply), in two layers: the transmitter's interceptor opens
// the outer one and drops its key, and Mono's WCF security wants a key of its own (named by
// thumbprint, the one form it reads) for the inner one. A SOAP fault with a SalaryDeclarationFault
// detail goes back unsigned, as the client's interceptor reads it. DeclareSalaryDeferred and
// SynchronizeContractDeferred keep the job, its addressees and the declaration and answer a job
// key; the first status call of a job finds it processing, later ones finished, with a
// plausibility computed from the declaration. GetContributionsFromDeclareSalary and
// GetResultFromSynchronizeContract answer for BVG-LPP from the kept job that has the request ID of
// their context: processing while the job runs, then the number of persons and the salary total
// declared for BVG-LPP, or an error when the job does not address BVG-LPP. Domain keys and
// passwords are not checked. As for ELM 4.0, the plain parts JobKey and JobFinished are written in
// the wrapper's namespace and JobKey is read in either.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;

namespace Elm.StandIn
{
    public class Elm30Distributor : SoapServer
    {
        private static readonly XNamespace St = "http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes";
        private static readonly XNamespace C = "http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer";
        private static readonly XNamespace Sd = "http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration";
        private const string Umlauts = "ÄËÖÜÁÉÓÚÀÈÒÙÂÊÔÛ";
        private const decimal FirstOperand = 999000000000.00M;
        private const string Bvg = "BVG-LPP";

        private class Job
        {
            public string Key, Kind, RequestId;
            public List<string> Addressees;
            public XElement Declaration;
            public int StatusCalls;
            public bool Finished { get { return StatusCalls > 1; } }
        }

        private class ElmFault : Exception
        {
            public ElmFault(string message) : base(message) { }
        }

        private readonly X509Certificate2 certificate;
        private readonly List<Job> jobs = new List<Job>();

        /// <summary>The distributor answers with its own certificate, which must hold the private key.</summary>
        public Elm30Distributor(X509Certificate2 certificate)
        {
            this.certificate = certificate;
        }

        protected override string Path { get { return "elm30"; } }

        protected override XmlDocument Handle(XmlDocument request)
        {
            X509Certificate2 client = null;
            if (WsSecurity.Decrypt(request, (RSA)certificate.PrivateKey) && (client = WsSecurity.Verify(request)) == null)
                return Envelope(Fault("Client", "The signature of the request is not valid.", null));
            var operation = XElement.Parse(WsSecurity.BodyContent(request).OuterXml);
            if (client == null && operation.Name != St + "Ping")
                return Envelope(Fault("Client", operation.Name.LocalName + " must be signed and encrypted for the distributor.", null));

            try
            {
                var reply = Envelope(Answer(operation).ToString(SaveOptions.DisableFormatting));
                if (client != null)
                {
                    WsSecurity.Sign(reply, certificate);
                    WsSecurity.Encrypt(reply, client, true);
                    WsSecurity.Encrypt(reply, client);
                }
                return reply;
            }
            catch (ElmFault e)
            {
                return Envelope(Fault("Client", e.Message, SalaryDeclarationFault(e.Message, operation)));
            }
        }

        private XElement Answer(XElement operation)
        {
            var name = operation.Name.LocalName;
            var context = operation.Element(C + "RequestContext");
            switch (name)
            {
                case "Ping":
                    return new XElement(St + "PingResponse", new XElement(St + "SystemDateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind)));
                case "CheckInteroperability":
                    var umlauts = (string)operation.Element(St + "UmlautString");
                    var first = (decimal)operation.Element(St + "FirstOperand");
                    var second = (decimal)operation.Element(St + "SecondOperand");
                    return new XElement(St + "CheckInteroperabilityResponse",
                        new XElement(St + "UmlautStringIsCorrect", umlauts == Umlauts),
                        new XElement(St + "FirstOperandIsCorrect", first == FirstOperand),
                        new XElement(St + "UmlautString", umlauts),
                        new XElement(St + "AdditionResult", first + second),
                        new XElement(St + "SubtractionResult", first - second),
                        new XElement(St + "SystemDateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind)));
                case "DeclareSalaryDeferred":
                case "SynchronizeContractDeferred":
                    var job = new Job
                    {
                        Key = Guid.NewGuid().ToString("N"),
                        Kind = name,
                        RequestId = (string)context?.Element(C + "RequestID"),
                        Addressees = operation.Elements(C + "Job").Elements(C + "Addressee").Select(a => a.Value).ToList(),
                        Declaration = operation.Element(C + "SalaryDeclaration") ?? throw new ElmFault(name + " holds no salary declaration."),
                    };
                    lock (jobs) jobs.Add(job);
                    return new XElement(St + (name + "Response"), ResponseContext("ResponseContext", context), new XElement(St + "JobKey", job.Key));
                case "GetStatusFromDeclareSalaryDeferred":
                case "GetStatusFromSynchronizeContractDeferred":
                    var key = (string)(operation.Element(C + "JobKey") ?? operation.Element(St + "JobKey"));
                    var kind = name.Substring("GetStatusFrom".Length);
                    Job status;
                    lock (jobs)
                    {
                        status = jobs.FirstOrDefault(j => j.Key == key && j.Kind == kind) ?? throw new ElmFault("Unknown job key " + key + ".");
                        status.StatusCalls++;
                    }
                    return new XElement(St + (name + "Response"), ResponseContext("ResponseContext", context), Plausibility(status), new XElement(St + "JobFinished", status.Finished));
                case "GetContributionsFromDeclareSalary":
                case "GetResultFromSynchronizeContract":
                    var requestId = (string)context?.Element(C + "RequestID");
                    var of = name == "GetContributionsFromDeclareSalary" ? "DeclareSalaryDeferred" : "SynchronizeContractDeferred";
                    Job result;
                    lock (jobs) result = jobs.LastOrDefault(j => j.RequestId == requestId && j.Kind == of) ?? throw new ElmFault("No " + of + " job for request " + requestId + ".");
                    if (operation.Element(C + "Domain")?.Element(C + Bvg) == null)
                        throw new ElmFault(name + " answers for BVG-LPP only.");
                    return new XElement(St + (name + "Response"), ResponseContext("ResponseContext", context), new XElement(C + "SalaryResult", new XElement(C + Bvg, Result(result))));
                default:
                    throw new ElmFault("Unknown operation " + name + ".");
            }
        }

        /// <summary>Processing while the job runs, then the persons and salary total declared for BVG-LPP.</summary>
        private static XElement Result(Job job)
        {
            if (!job.Finished)
                return new XElement(C + "Processing", new XElement(C + "ExpectedAvailability", XmlConvert.ToString(DateTime.Today, "yyyy-MM-dd")));
            if (!job.Addressees.Contains(Bvg))
                return new XElement(C + "Error", new XElement(C + "EndUserInformation", "The declaration does not address " + Bvg + "."), new XElement(C + "DetailInformation", "Job " + job.Key));
            var salaries = Salaries(job, Bvg).ToList();
            return new XElement(C + "Success",
                new XElement(C + "PersonCount", salaries.Select(s => s.Parent).Distinct().Count()),
                new XElement(C + "SalaryTotal", salaries.Sum(s => (decimal)s)));
        }

        private static IEnumerable<XElement> Salaries(Job job, string domain)
        {
            return job.Declaration.Descendants(Sd + "Salary").Where(s => (string)s.Attribute("Domain") == domain);
        }

        /// <summary>Tells how many persons the job declares and warns of addressed domains without salaries.</summary>
        private static XElement Plausibility(Job job)
        {
            var persons = job.Declaration.Descendants(Sd + "Person").Count();
            var warnings = job.Addressees.Where(d => !Salaries(job, d).Any()).Select(d => Notification("Notification", "Warning", 2, "No salary is declared for " + d + "."));
            return new XElement(C + "PlausibilityState",
                warnings.Any() ? new XElement(C + "Warning", warnings) : null,
                new XElement(C + "Info", Notification("Notification", "Info", 1, persons + " persons declared for " + string.Join(", ", job.Addressees) + ".")));
        }

        private static XElement Notification(string name, string level, int code, string text)
        {
            return new XElement(C + name, new XElement(C + "QualityLevel", level), new XElement(C + "DescriptionCode", code), new XElement(C + "Description", text));
        }

        private static XElement ResponseContext(string name, XElement requestContext)
        {
            return new XElement(C + name,
                new XElement(C + "UserAgent",
                    new XElement(C + "Producer", "Program"),
                    new XElement(C + "Name", "ELM distributor stand-in"),
                    new XElement(C + "Version", "3.0")),
                new XElement(C + "InstitutionName", "ELM distributor stand-in"),
                new XElement(C + "TransmissionDate", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind)),
                new XElement(C + "ResponseID", Guid.NewGuid().ToString("N")),
                new XElement(C + "RequestID", (string)requestContext?.Element(C + "RequestID") ?? ""));
        }

        private static string SalaryDeclarationFault(string text, XElement operation)
        {
            return new XElement(St + "SalaryDeclarationFault",
                ResponseContext("FaultContext", operation.Element(C + "RequestContext")),
                new XElement(C + "FaultState", new XElement(C + "Code", "NOT_accepted"), Notification("Error", "Error", 4000, text))).ToString(SaveOptions.DisableFormatting);
        }
    }
}
