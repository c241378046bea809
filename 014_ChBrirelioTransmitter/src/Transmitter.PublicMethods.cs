using System;
using System.Collections;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Ch.Brirelio.Transmitter.Proxy;
using Microsoft.Web.Services3;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Tokens;
using System.Diagnostics;
using System.Web;
using System.Web.Services.Protocols;
using System.Xml;

namespace Ch.Brirelio.Transmitter
{
    public class Transmitter
    {

        #region Default Configuration
        private const string lcEndpoint =
            "https://distributor.brirelio.ch/services/elm-pucs-puns/SalaryDeclaration/20051002";
        #endregion

        #region Public_Methods
        public void SdcSchemaPath(string lcSchemaPath)
        {
            lcSchemaFolder = lcSchemaPath;
        }

        public void SdcLogParamDefine(double lnLogUserLevel, string lcLogFile)
        {
            Trace.lnLogLevel = lnLogUserLevel;
            Trace.lcLogFilePath = lcLogFile;
        }

        public void SdcWorkingMode(int lnMode)
        {
            lnWorkingMode = lnMode;
        }

        public string SdcAccessibility(string lcInputText, string lcUrl)
        {
            return TransmitterAccessibility.SdcAccessibility(lcInputText, lcUrl, lcEndpoint);
        }

        public InteroperabilityResults SdcInteroperability(string lcMonitoringID,
            string lcUpperString,
            double lnFirstOperand,
            double lnSecondOperand,
            DateTime ldDateTime,
            string lcUrl,
            string lcCert1,
            string lcCert1Password,
            string lcCert2,
            string lcCert3)
        {
        return TransmitterInteroperability.SdcInteroperability(lcMonitoringID,
            lcUpperString,
            lnFirstOperand,
            lnSecondOperand,
            ldDateTime,
            lcUrl,
            lcEndpoint,
            lcCert1,
            lcCert1Password,
            lcCert2,
            lcCert3);
           
        }

        public string XMLFileProcessLocal(string lcXMLFile,
            bool llSignature,
            string lcEndPointUrl,
            string lcCert1,
            string lcCert1Password,
            string lcCert2)
        {
            return TransmitterXMLFileProcessLocal.XMLFileProcessLocal(lcXMLFile,
            llSignature,
            lcEndPointUrl,
            lcCert1,
            lcCert1Password,
            lcEndpoint,
            lcCert2);
        }



        public XMLFileProcessResults XMLFileProcess(string lcXMLFile,
            string lcMonitoringID,
            bool llSignature,
            bool llEncryption,
            bool llSigResponse,
            string lcEndPointUrl,
            bool llEIV,
            string lcEIVFile,
            bool llOffline,
            bool llCertificatesInstall,
            string lcCert1,
            string lcCert1Password,
            string lcCert2,
            string lcCert3)
        {
            return TransmitterXMLFileProcess.XMLFileProcess(lcXMLFile,
            lcMonitoringID,
            llSignature,
            llEncryption,
            llSigResponse,
            lcEndPointUrl,
            llEIV,
            lcEIVFile,
            llOffline,
            llCertificatesInstall,
            lcCert1,
            lcCert1Password,
            lcCert2,
            lcCert3,
            lcEndpoint,
            lcEIVDefaultFile);
        }

        public string SdcCertificatesInstall(string lcCert1, string lcCert1Password, string lcCert2, string lcCert3)
        {
            return TransmitterCertificatesInstall.SdcCertificatesInstall(lcCert1, lcCert1Password, lcCert2, lcCert3);
        }


        public StatusResults SdcStatusCheck(string lcContext,
        string lcJobKey,
        string lcUrl,
        string lcCert1,
        string lcCert1Password,
        string lcCert2,
        string lcCert3)
        {
            return TransmitterStatus.SdcStatusCheck(lcContext,
        lcJobKey,
        lcUrl,
        lcEndpoint,
        lcCert1,
        lcCert1Password,
        lcCert2,
        lcCert3);
        }


        #endregion Public_Methods

        #region Private_Methods_and_Variables
        public static string lcSchemaFolder = "";
        public static int lnWorkingMode = 2;
        string lcEIVDefaultFile = @"\eiv.xml";
        #endregion
    }

    class ClientInputFilter : ReceiveSecurityFilter
    {
        private readonly X509SecurityToken encToken;
        private readonly bool forceResponseSignature;
        private readonly X509SecurityToken sigToken;

        public ClientInputFilter(string serviceActor, bool isClient, X509SecurityToken sigToken, X509SecurityToken encToken, bool forceResponseSignature) : base(serviceActor, isClient)
        {
            this.sigToken = sigToken;
            this.encToken = encToken;
            this.forceResponseSignature = forceResponseSignature;
        }

        public override SoapFilterResult ProcessMessage(SoapEnvelope envelope)
        {

            XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager((envelope as XmlDocument).NameTable);
            xmlNamespaceManager.AddNamespace("wsse", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            xmlNamespaceManager.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
            xmlNamespaceManager.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
            xmlNamespaceManager.AddNamespace("soapenc", "http://schemas.xmlsoap.org/soap/encoding/");
            xmlNamespaceManager.AddNamespace("e", "http://www.w3.org/2001/04/xmlenc#");

            XmlNodeList keyInfoNodes = envelope.SelectNodes("/soapenv:Envelope/soapenv:Header/wsse:Security/e:EncryptedKey/ds:KeyInfo", xmlNamespaceManager);
            if (keyInfoNodes.Count != 0)
            {
                XmlNodeList tokenReferenceNodes = keyInfoNodes[0].SelectNodes("wsse:SecurityTokenReference", xmlNamespaceManager);
                XmlNodeList encryptedKeyNodes = envelope.SelectNodes("/soapenv:Envelope/soapenv:Header/wsse:Security/e:EncryptedKey", xmlNamespaceManager);
                SecurityTokenReference securityTokenReference = new SecurityTokenReference((XmlElement)tokenReferenceNodes[0]);
                KeyIdentifier keyIdentifier = new KeyIdentifier(this.sigToken.KeyIdentifier.Identifier);
                securityTokenReference.KeyIdentifier = keyIdentifier;
                keyInfoNodes[0].RemoveAll();
                keyInfoNodes[0].AppendChild(securityTokenReference.GetXml((XmlDocument)envelope));
                EncryptedKeyToken encryptedKeyToken = new EncryptedKeyToken((XmlElement)encryptedKeyNodes[0]);
                ((SecurityTokenManager)new EncryptedKeyTokenManager()).VerifyToken((SecurityToken)encryptedKeyToken);
            }
            return base.ProcessMessage(envelope);
        }

        public override void ValidateMessageSecurity(SoapEnvelope envelope, Security security)
        {
            if (this.forceResponseSignature && envelope.GetElementsByTagName("Fault", "http://schemas.xmlsoap.org/soap/envelope/").Count == 0)
            {
                bool bodySigned = false;
                bool timestampSigned = false;
                if (security != null)
                {
                    SecurityElementCollection elements = security.Elements;
                    for (int index = 0; index < elements.Count; ++index)
                    {
                        if (elements[index] is MessageSignature)
                        {
                            MessageSignature messageSignature = (MessageSignature)elements[index];
                            X509SecurityToken signingToken = messageSignature.SigningToken as X509SecurityToken;
                            if (signingToken == null || this.encToken == null || signingToken.Certificate == null || this.encToken.Certificate == null
                                || !string.Equals(signingToken.Certificate.Thumbprint, this.encToken.Certificate.Thumbprint, StringComparison.OrdinalIgnoreCase))
                                continue;
                            ArrayList references = messageSignature.SignedInfo.References;
                            for (int i = 0; i < references.Count; ++i)
                            {
                                SignatureReference signatureReference = (SignatureReference)references[i];
                                if (signatureReference.TargetElement.LocalName.Equals("Body") && signatureReference.TargetElement.NamespaceURI.Equals("http://schemas.xmlsoap.org/soap/envelope/"))
                                    bodySigned = true;
                                if (signatureReference.TargetElement.LocalName.Equals("Timestamp") && signatureReference.TargetElement.NamespaceURI.Equals("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd"))
                                    timestampSigned = true;
                            }
                        }
                    }
                }
                if (!bodySigned || !timestampSigned)
                    throw new ResponseProcessingException("Response was not signed or not all required elements are signed!", (Exception)null, envelope);
            }
        }
    }

    class Trace
    {
        #region Public_Methods_and_variables
        public static double lnLogLevel = 0;
        public static string lcLogFilePath;

        public static void WriteTrace0(string lcState, string lcText, string lcDetail)
        {
            if (lnLogLevel >= 0) Write(lcState, lcText, lcDetail);
        }


        public static void WriteTrace1(string lcState, string lcText, string lcDetail)
        {
            if (lnLogLevel >= 1) Write(lcState, lcText, lcDetail);
        }


        public static void WriteTrace2(string lcState, string lcText, string lcDetail)
        {
            if (lnLogLevel >= 2) Write(lcState, lcText, lcDetail);
        }


        public static void WriteTrace3(string lcState, string lcText, string lcDetail)
        {
            if (lnLogLevel >= 3) Write(lcState, lcText, lcDetail);
        }


        public static void Write(string lcState, string lcText, string lcDetail)
        {

            string lcHelpMessage;
            System.DateTime ldNow = System.DateTime.Now;

            lcHelpMessage = ldNow.ToShortDateString();
            lcHelpMessage = lcHelpMessage + ";" + ldNow.ToLongTimeString();
            lcHelpMessage = lcHelpMessage + ";" + lcState;
            lcHelpMessage = lcHelpMessage + ";" + lcText;
            lcHelpMessage = lcHelpMessage + ";" + lcDetail;

            WriteTraceToFile(lcHelpMessage);



        }


        public static void WriteTraceToFile(string lcMessage)
        {
            StreamWriter oWriter = null;
            if (!File.Exists(lcLogFilePath))
            {
                oWriter = File.CreateText(lcLogFilePath);
            }
            else
            {
                if (IsFileOpen(lcLogFilePath))
                {
                    string lcNewFileName = System.IO.Path.GetDirectoryName(lcLogFilePath) + @"\" 
                        + System.IO.Path.GetFileNameWithoutExtension(lcLogFilePath) + 
                        "_" + System.DateTime.Now.ToLongTimeString().Replace(":", "_") + "_" + System.DateTime.Now.ToShortDateString() + ".csv";

                    lcLogFilePath = lcNewFileName;
                    oWriter = File.CreateText(lcLogFilePath);
                }
                else
                    oWriter = File.AppendText(lcLogFilePath);
            }

            oWriter.WriteLine(lcMessage);
            oWriter.Close();

        }

        public static bool IsFileOpen(string lcFile)
        {
            bool llHelp = false;

            try
            {
                if (!System.IO.File.Exists(lcFile))
                {
                    throw new System.IO.FileNotFoundException(lcFile + " could not be found!");
                }

                System.IO.FileStream oFileStream = System.IO.File.OpenRead(lcFile);
                oFileStream.Close();
            }
            catch
            {
                llHelp = true;
            }

            return llHelp;
        }


        #endregion Public_Methods_and_variables

    }
}

namespace Ch.Brirelio.Transmitter.Proxy
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SalaryDeclarationSOAPBinding", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationService")]
    public class SalaryDeclarationServiceWse : Microsoft.Web.Services3.WebServicesClientProtocol {
        
        private System.Threading.SendOrPostCallback DeclareSalaryOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeclareSalaryDeferredOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetStatusFromDeferredDeclarationOperationCompleted;
        
        private System.Threading.SendOrPostCallback PingOperationCompleted;
        
        private System.Threading.SendOrPostCallback CheckInteroperabilityOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public SalaryDeclarationServiceWse() {
            this.Url = "http://receiver.example:8001/services/SalaryDeclaration";
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event DeclareSalaryCompletedEventHandler DeclareSalaryCompleted;
        
        public event DeclareSalaryDeferredCompletedEventHandler DeclareSalaryDeferredCompleted;
        
        public event GetStatusFromDeferredDeclarationCompletedEventHandler GetStatusFromDeferredDeclarationCompleted;
        
        public event PingCompletedEventHandler PingCompleted;
        
        public event CheckInteroperabilityCompletedEventHandler CheckInteroperabilityCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationServiceTypes", ResponseNamespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationServiceTypes", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("ResponseContext", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")]
        public ResponseContextType DeclareSalary([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")] RequestContextType RequestContext, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")] JobType Job, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")] SubstitutionType Substitution, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")] SalaryDeclarationType SalaryDeclaration, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")] out PlausibilityStateType PlausibilityState, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")] out bool JobFinished) {
            object[] results = this.Invoke("DeclareSalary", new object[] {
                        RequestContext,
                        Job,
                        Substitution,
                        SalaryDeclaration});
            PlausibilityState = ((PlausibilityStateType)(results[1]));
            JobFinished = ((bool)(results[2]));
            return ((ResponseContextType)(results[0]));
        }
        
        public void DeclareSalaryAsync(RequestContextType RequestContext, JobType Job, SubstitutionType Substitution, SalaryDeclarationType SalaryDeclaration) {
            this.DeclareSalaryAsync(RequestContext, Job, Substitution, SalaryDeclaration, null);
        }
        
        public void DeclareSalaryAsync(RequestContextType RequestContext, JobType Job, SubstitutionType Substitution, SalaryDeclarationType SalaryDeclaration, object userState) {
            if ((this.DeclareSalaryOperationCompleted == null)) {
                this.DeclareSalaryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeclareSalaryOperationCompleted);
            }
            this.InvokeAsync("DeclareSalary", new object[] {
                        RequestContext,
                        Job,
                        Substitution,
                        SalaryDeclaration}, this.DeclareSalaryOperationCompleted, userState);
        }
        
        private void OnDeclareSalaryOperationCompleted(object arg) {
            if ((this.DeclareSalaryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeclareSalaryCompleted(this, new DeclareSalaryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationServiceTypes", ResponseNamespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationServiceTypes", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("ResponseContext", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")]
        public ResponseContextType DeclareSalaryDeferred([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")] RequestContextType RequestContext, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")] JobType Job, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")] SubstitutionType Substitution, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")] SalaryDeclarationType SalaryDeclaration, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")] out string JobKey) {
            object[] results = this.Invoke("DeclareSalaryDeferred", new object[] {
                        RequestContext,
                        Job,
                        Substitution,
                        SalaryDeclaration});
            JobKey = ((string)(results[1]));
            return ((ResponseContextType)(results[0]));
        }
        
        public void DeclareSalaryDeferredAsync(RequestContextType RequestContext, JobType Job, SubstitutionType Substitution, SalaryDeclarationType SalaryDeclaration) {
            this.DeclareSalaryDeferredAsync(RequestContext, Job, Substitution, SalaryDeclaration, null);
        }
        
        public void DeclareSalaryDeferredAsync(RequestContextType RequestContext, JobType Job, SubstitutionType Substitution, SalaryDeclarationType SalaryDeclaration, object userState) {
            if ((this.DeclareSalaryDeferredOperationCompleted == null)) {
                this.DeclareSalaryDeferredOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeclareSalaryDeferredOperationCompleted);
            }
            this.InvokeAsync("DeclareSalaryDeferred", new object[] {
                        RequestContext,
                        Job,
                        Substitution,
                        SalaryDeclaration}, this.DeclareSalaryDeferredOperationCompleted, userState);
        }
        
        private void OnDeclareSalaryDeferredOperationCompleted(object arg) {
            if ((this.DeclareSalaryDeferredCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeclareSalaryDeferredCompleted(this, new DeclareSalaryDeferredCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationServiceTypes", ResponseNamespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationServiceTypes", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("ResponseContext", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")]
        public ResponseContextType GetStatusFromDeferredDeclaration([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")] RequestContextType RequestContext, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")] string JobKey, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")] out PlausibilityStateType PlausibilityState, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")] out bool JobFinished) {
            object[] results = this.Invoke("GetStatusFromDeferredDeclaration", new object[] {
                        RequestContext,
                        JobKey});
            PlausibilityState = ((PlausibilityStateType)(results[1]));
            JobFinished = ((bool)(results[2]));
            return ((ResponseContextType)(results[0]));
        }
        
        public void GetStatusFromDeferredDeclarationAsync(RequestContextType RequestContext, string JobKey) {
            this.GetStatusFromDeferredDeclarationAsync(RequestContext, JobKey, null);
        }
        
        public void GetStatusFromDeferredDeclarationAsync(RequestContextType RequestContext, string JobKey, object userState) {
            if ((this.GetStatusFromDeferredDeclarationOperationCompleted == null)) {
                this.GetStatusFromDeferredDeclarationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetStatusFromDeferredDeclarationOperationCompleted);
            }
            this.InvokeAsync("GetStatusFromDeferredDeclaration", new object[] {
                        RequestContext,
                        JobKey}, this.GetStatusFromDeferredDeclarationOperationCompleted, userState);
        }
        
        private void OnGetStatusFromDeferredDeclarationOperationCompleted(object arg) {
            if ((this.GetStatusFromDeferredDeclarationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetStatusFromDeferredDeclarationCompleted(this, new GetStatusFromDeferredDeclarationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationServiceTypes", ResponseNamespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationServiceTypes", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Ping(ref string Echo) {
            object[] results = this.Invoke("Ping", new object[] {
                        Echo});
            Echo = ((string)(results[0]));
        }
        
        public void PingAsync(string Echo) {
            this.PingAsync(Echo, null);
        }
        
        public void PingAsync(string Echo, object userState) {
            if ((this.PingOperationCompleted == null)) {
                this.PingOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPingOperationCompleted);
            }
            this.InvokeAsync("Ping", new object[] {
                        Echo}, this.PingOperationCompleted, userState);
        }
        
        private void OnPingOperationCompleted(object arg) {
            if ((this.PingCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PingCompleted(this, new PingCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationServiceTypes", ResponseNamespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationServiceTypes", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("UmlautStringIsCorrect")]
        public bool CheckInteroperability(ref string UmlautString, decimal FirstOperand, decimal SecondOperand, ref System.DateTime SystemDateTime, string MonitoringID, out bool FirstOperandIsCorrect, out decimal AdditionResult, out decimal SubtractionResult) {
            object[] results = this.Invoke("CheckInteroperability", new object[] {
                        UmlautString,
                        FirstOperand,
                        SecondOperand,
                        SystemDateTime,
                        MonitoringID});
            UmlautString = ((string)(results[1]));
            SystemDateTime = ((System.DateTime)(results[2]));
            FirstOperandIsCorrect = ((bool)(results[3]));
            AdditionResult = ((decimal)(results[4]));
            SubtractionResult = ((decimal)(results[5]));
            return ((bool)(results[0]));
        }
        
        public void CheckInteroperabilityAsync(string UmlautString, decimal FirstOperand, decimal SecondOperand, System.DateTime SystemDateTime, string MonitoringID) {
            this.CheckInteroperabilityAsync(UmlautString, FirstOperand, SecondOperand, SystemDateTime, MonitoringID, null);
        }
        
        public void CheckInteroperabilityAsync(string UmlautString, decimal FirstOperand, decimal SecondOperand, System.DateTime SystemDateTime, string MonitoringID, object userState) {
            if ((this.CheckInteroperabilityOperationCompleted == null)) {
                this.CheckInteroperabilityOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckInteroperabilityOperationCompleted);
            }
            this.InvokeAsync("CheckInteroperability", new object[] {
                        UmlautString,
                        FirstOperand,
                        SecondOperand,
                        SystemDateTime,
                        MonitoringID}, this.CheckInteroperabilityOperationCompleted, userState);
        }
        
        private void OnCheckInteroperabilityOperationCompleted(object arg) {
            if ((this.CheckInteroperabilityCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CheckInteroperabilityCompleted(this, new CheckInteroperabilityCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
}
