// Stand-in for the ELM 3.0 (sd/20090803) side of the Swissdec salary declaration distributor that
// QuaroLor's ELM 3.0 Transmitter (010) talks to through WCF message security with mutual
// certificates; what it shares with the ELM 4.0 side (jobs, status, results, faults) is in
// ElmDistributor.cs. Its replies are signed and encrypted for the client (Mono's WCF client refuses an
// unsigned reply) in two layers: the transmitter's interceptor opens the outer one and drops its key,
// and Mono's WCF security wants a key of its own (named by thumbprint, the one form it reads) for the
// inner one. A refused request's SalaryDeclarationFault, which the client's interceptor reads, holds
// code NOT_accepted and the notification as an Error. DeclareSalaryDeferred and
// SynchronizeContractDeferred keep the job, its addressees and the declaration and answer a job key.
// GetContributionsFromDeclareSalary and GetResultFromSynchronizeContract answer for BVG-LPP only from
// the kept job: processing while the job runs, then the number of persons and the salary total
// declared for BVG-LPP, or an error when the job does not address BVG-LPP.
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;

namespace Elm.StandIn
{
    public class Elm30Distributor : ElmDistributor
    {
        private const string Bvg = "BVG-LPP";

        /// <summary>The distributor answers with its own certificate, which must hold the private key.</summary>
        public Elm30Distributor(X509Certificate2 certificate)
            : base(certificate, "20090803", new Dictionary<string, string>
            {
                { "DeclareSalaryDeferred", "GetContributionsFromDeclareSalary" },
                { "SynchronizeContractDeferred", "GetResultFromSynchronizeContract" },
            })
        {
        }

        protected override string Path { get { return "elm30"; } }

        protected override void Seal(XmlDocument reply, X509Certificate2 client)
        {
            WsSecurity.Sign(reply, certificate);
            WsSecurity.Encrypt(reply, client, true);
            WsSecurity.Encrypt(reply, client);
        }

        protected override string ResultDomain(string operation, XElement domain)
        {
            if (domain?.Element(C + Bvg) == null)
                throw new ElmFault(operation + " answers for BVG-LPP only.");
            return Bvg;
        }

        protected override IEnumerable<XElement> UserAgentVersion()
        {
            return new[] { new XElement(C + "Version", "3.0") };
        }

        protected override XElement FaultState(string text)
        {
            return new XElement(C + "FaultState", new XElement(C + "Code", "NOT_accepted"), Notification("Error", "Error", 4000, text));
        }
    }
}
