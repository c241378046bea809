// Stand-in for the ELM 4.0 (sd/20130514) side of the Swissdec salary declaration distributor that
// QuaroLor's Transmitter (013) talks to; what it shares with the ELM 3.0 side (jobs, status, results,
// faults) is in ElmDistributor.cs. Ping and CheckInteroperability report the distributor's clock,
// which ClockOffset shifts. Replies are signed and encrypted for the client in one layer.
// DeclareSalary and SynchronizeContract keep the job, the addressees and the declaration and answer a
// job key. GetResultFromDeclareSalary and GetResultFromSynchronizeContract answer per domain from the
// kept declaration: processing while the job runs, then the number of persons and the salary total of
// an addressed domain, or NotSupported (AHV-AVS, FAK-CAF, UVG-LAA, UVGZ-LAAC, KTG-AMC) / an error
// (BVG-LPP, TaxAtSource, Statistic) for one it did not address; other domains have no results. A
// refused request's SalaryDeclarationFault holds code 4000 and the notification within an Error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;

namespace Elm.StandIn
{
    public class Elm40Distributor : ElmDistributor
    {
        private static readonly string[] ChoiceDomains = { "AHV-AVS", "FAK-CAF", "UVG-LAA", "UVGZ-LAAC", "KTG-AMC" };
        private static readonly string[] ResultDomains = ChoiceDomains.Concat(new[] { "BVG-LPP", "TaxAtSource", "Statistic" }).ToArray();

        /// <summary>The distributor answers with its own certificate, which must hold the private key.</summary>
        public Elm40Distributor(X509Certificate2 certificate)
            : base(certificate, "20130514", new Dictionary<string, string>
            {
                { "DeclareSalary", "GetResultFromDeclareSalary" },
                { "SynchronizeContract", "GetResultFromSynchronizeContract" },
            })
        {
        }

        /// <summary>How far the distributor's clock, as Ping reports it, is off.</summary>
        public TimeSpan ClockOffset { get; set; }

        protected override string Path { get { return "elm40"; } }

        protected override DateTime SystemDateTime { get { return DateTime.Now + ClockOffset; } }

        protected override void Seal(XmlDocument reply, X509Certificate2 client)
        {
            WsSecurity.Seal(reply, certificate, client);
        }

        protected override string ResultDomain(string operation, XElement domain)
        {
            var name = domain?.Elements().FirstOrDefault()?.Name.LocalName;
            if (!ResultDomains.Contains(name))
                throw new ElmFault("The distributor has no results for the domain " + name + ".");
            return name;
        }

        protected override bool NotSupported(string domain)
        {
            return ChoiceDomains.Contains(domain);
        }

        protected override IEnumerable<XElement> UserAgentVersion()
        {
            return new[] { new XElement(C + "Version", "4.0"), new XElement(C + "Certificate", "none"), new XElement(C + "ELM-SalaryStandardVersion", "4.0") };
        }

        protected override XElement FaultState(string text)
        {
            return new XElement(C + "FaultState", new XElement(C + "Code", "4000"), new XElement(C + "Error", Notification("Notification", "Error", 4000, text)));
        }
    }
}
