// Part of the ELM distributor stand-in (see SoapServer.cs): what its ELM 4.0 (Elm40Distributor.cs) and
// ELM 3.0 (Elm30Distributor.cs) sides share; each version gives its schema date, its operation names,
// how it seals a reply, which domains it answers results for, its user agent and its fault state.
// Ping answers in the clear with the distributor's clock. Every other operation must come signed and
// with its body encrypted for the distributor's certificate; the distributor opens it, checks the
// signature with the client's token and answers signed and encrypted for that client; a SOAP fault
// (with a SalaryDeclarationFault detail when the distributor refuses the request) goes back unsigned.
// CheckInteroperability checks the umlaut string and the first operand and adds and subtracts the
// operands. Each job operation (e.g. DeclareSalary) keeps the job, its addressees and the declaration
// and answers a job key; the first status call of a job finds it processing, later ones finished, with
// a plausibility computed from the declaration. A job's result operation finds the last job of its kind
// with the request ID of its context and answers for a domain: processing while the job runs, then the
// number of persons and the salary total declared for an addressed domain, or an error (NotSupported
// where the version says so) for one the job did not address. Domain keys and passwords are not checked.
// Mono 6.8's XmlSerializer message formatter writes and reads a message contract's plain parts
// (JobKey, JobFinished) in the wrapper's namespace rather than the one the contract names, so the
// stand-in reads JobKey in either and answers both in the wrapper's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;

namespace Elm.StandIn
{
    public abstract class ElmDistributor : SoapServer
    {
        private const string Umlauts = "ÄËÖÜÁÉÓÚÀÈÒÙÂÊÔÛ";
        private const decimal FirstOperand = 999000000000.00M;

        private class Job
        {
            public string Key, Kind, RequestId;
            public List<string> Addressees;
            public XElement Declaration;
            public int StatusCalls;
            public bool Finished { get { return StatusCalls > 1; } }
        }

        protected class ElmFault : Exception
        {
            public ElmFault(string message) : base(message) { }
        }

        protected readonly XNamespace St, C, Sd;
        protected readonly X509Certificate2 certificate;
        private readonly IDictionary<string, string> jobOperations;
        private readonly List<Job> jobs = new List<Job>();

        /// <param name="certificate">The distributor's own certificate, which must hold the private key.</param>
        /// <param name="schema">The date in the version's schema namespaces, e.g. "20130514".</param>
        /// <param name="jobOperations">Each operation that keeps a job, with the operation that answers its results.</param>
        protected ElmDistributor(X509Certificate2 certificate, string schema, IDictionary<string, string> jobOperations)
        {
            this.certificate = certificate;
            St = "http://www.brirelio.ch/schema/sd/" + schema + "/SalaryDeclarationServiceTypes";
            C = "http://www.brirelio.ch/schema/sd/" + schema + "/SalaryDeclarationContainer";
            Sd = "http://www.brirelio.ch/schema/sd/" + schema + "/SalaryDeclaration";
            this.jobOperations = jobOperations;
        }

        /// <summary>The distributor's clock as Ping and CheckInteroperability report it.</summary>
        protected virtual DateTime SystemDateTime { get { return DateTime.Now; } }

        /// <summary>Signs the reply and encrypts it for the client.</summary>
        protected abstract void Seal(XmlDocument reply, X509Certificate2 client);

        /// <summary>The domain a result operation answers for, read from its Domain element; an ElmFault where there is none.</summary>
        protected abstract string ResultDomain(string operation, XElement domain);

        /// <summary>Whether a domain the job did not address is answered NotSupported rather than with an error.</summary>
        protected virtual bool NotSupported(string domain) { return false; }

        /// <summary>The version elements of the distributor's user agent.</summary>
        protected abstract IEnumerable<XElement> UserAgentVersion();

        /// <summary>The FaultState of a SalaryDeclarationFault that tells the text.</summary>
        protected abstract XElement FaultState(string text);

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
                    Seal(reply, client);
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
            if (name == "Ping")
                return new XElement(St + "PingResponse", new XElement(St + "SystemDateTime", XmlConvert.ToString(SystemDateTime, XmlDateTimeSerializationMode.RoundtripKind)));
            if (name == "CheckInteroperability")
            {
                var umlauts = (string)operation.Element(St + "UmlautString");
                var first = (decimal)operation.Element(St + "FirstOperand");
                var second = (decimal)operation.Element(St + "SecondOperand");
                return new XElement(St + "CheckInteroperabilityResponse",
                    new XElement(St + "UmlautStringIsCorrect", umlauts == Umlauts),
                    new XElement(St + "FirstOperandIsCorrect", first == FirstOperand),
                    new XElement(St + "UmlautString", umlauts),
                    new XElement(St + "AdditionResult", first + second),
                    new XElement(St + "SubtractionResult", first - second),
                    new XElement(St + "SystemDateTime", XmlConvert.ToString(SystemDateTime, XmlDateTimeSerializationMode.RoundtripKind)));
            }
            if (jobOperations.ContainsKey(name))
            {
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
            }
            var kind = jobOperations.Keys.FirstOrDefault(k => name == "GetStatusFrom" + k);
            if (kind != null)
            {
                var key = (string)(operation.Element(C + "JobKey") ?? operation.Element(St + "JobKey"));
                Job status;
                lock (jobs)
                {
                    status = jobs.FirstOrDefault(j => j.Key == key && j.Kind == kind) ?? throw new ElmFault("Unknown job key " + key + ".");
                    status.StatusCalls++;
                }
                return new XElement(St + (name + "Response"), ResponseContext("ResponseContext", context), Plausibility(status), new XElement(St + "JobFinished", status.Finished));
            }
            kind = jobOperations.Keys.FirstOrDefault(k => name == jobOperations[k]);
            if (kind != null)
            {
                var requestId = (string)context?.Element(C + "RequestID");
                Job result;
                lock (jobs) result = jobs.LastOrDefault(j => j.RequestId == requestId && j.Kind == kind) ?? throw new ElmFault("No " + kind + " job for request " + requestId + ".");
                var domain = ResultDomain(name, operation.Element(C + "Domain"));
                return new XElement(St + (name + "Response"), ResponseContext("ResponseContext", context), new XElement(C + "SalaryResult", new XElement(C + domain, Result(result, domain))));
            }
            throw new ElmFault("Unknown operation " + name + ".");
        }

        /// <summary>Processing while the job runs, then the domain's persons and salary total.</summary>
        private XElement Result(Job job, string domain)
        {
            if (!job.Finished)
                return new XElement(C + "Processing", new XElement(C + "ExpectedAvailability", XmlConvert.ToString(DateTime.Today, "yyyy-MM-dd")));
            if (!job.Addressees.Contains(domain))
                return NotSupported(domain)
                    ? new XElement(C + "NotSupported")
                    : new XElement(C + "Error", new XElement(C + "EndUserInformation", "The declaration does not address " + domain + "."), new XElement(C + "DetailInformation", "Job " + job.Key));
            var salaries = Salaries(job, domain).ToList();
            return new XElement(C + "Success",
                new XElement(C + "PersonCount", salaries.Select(s => s.Parent).Distinct().Count()),
                new XElement(C + "SalaryTotal", salaries.Sum(s => (decimal)s)));
        }

        private IEnumerable<XElement> Salaries(Job job, string domain)
        {
            return job.Declaration.Descendants(Sd + "Salary").Where(s => (string)s.Attribute("Domain") == domain);
        }

        /// <summary>Tells how many persons the job declares and warns of addressed domains without salaries.</summary>
        private XElement Plausibility(Job job)
        {
            var persons = job.Declaration.Descendants(Sd + "Person").Count();
            var warnings = job.Addressees.Where(d => !Salaries(job, d).Any()).Select(d => Notification("Notification", "Warning", 2, "No salary is declared for " + d + "."));
            return new XElement(C + "PlausibilityState",
                warnings.Any() ? new XElement(C + "Warning", warnings) : null,
                new XElement(C + "Info", Notification("Notification", "Info", 1, persons + " persons declared for " + string.Join(", ", job.Addressees) + ".")));
        }

        protected XElement Notification(string name, string level, int code, string text)
        {
            return new XElement(C + name, new XElement(C + "QualityLevel", level), new XElement(C + "DescriptionCode", code), new XElement(C + "Description", text));
        }

        private XElement ResponseContext(string name, XElement requestContext)
        {
            return new XElement(C + name,
                new XElement(C + "UserAgent",
                    new XElement(C + "Producer", "Program"),
                    new XElement(C + "Name", "ELM distributor stand-in"),
                    UserAgentVersion()),
                new XElement(C + "InstitutionName", "ELM distributor stand-in"),
                new XElement(C + "TransmissionDate", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind)),
                new XElement(C + "ResponseID", Guid.NewGuid().ToString("N")),
                new XElement(C + "RequestID", (string)requestContext?.Element(C + "RequestID") ?? ""));
        }

        private string SalaryDeclarationFault(string text, XElement operation)
        {
            return new XElement(St + "SalaryDeclarationFault",
                ResponseContext("FaultContext", operation.Element(C + "RequestContext")),
                FaultState(text)).ToString(SaveOptions.DisableFormatting);
        }
    }
}
