/*
 * Wraps a client proxy for a salary declaration web service and drives its operations: a ping, an
 * interoperability test, deferred salary declaration and contract synchronization, status polling
 * for both, and fetching their results. Every public operation first calls GetElmProxy, which
 * builds a fresh ElmProxy from this object's properties, makes sure the three certificates are in
 * the current user's stores, and points the request and response dumps at XMLWritePath. The
 * deferred sends keep the returned job key and an XML copy of the request context in Jobkey and
 * Context, and the status and result calls read those back, so a send must succeed, or those
 * properties be set by hand, before polling. Most SOAP faults and exceptions are caught, written
 * through writeLog and copied into the error fields of the returned status objects.
 */
extern alias Elm40;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Xml.Schema;
using System.Net.Security;
using System.IO;
using System.Xml.Serialization;
using Brirelio.Elm.Transmitter;
using Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer;
using Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes;
using Elm40::QuaroLor;
// 013's InstallCertificate, which also puts the private key where Mono's store looks for it.
using ElmUtils4 = Elm40::QuaroLor.Brirelio.Elm.Transmitter4.ElmUtils;

namespace QuaroLor
{
    /// <summary>
    /// Instance state is shared between calls. The proxy field is replaced by each operation, and
    /// Jobkey and Context hold a single job, so a second deferred send of either kind replaces the
    /// job that the first one started.
    /// </summary>
    public class Transmitter
    {
        #region public - private - fields

        /// <summary>
        /// Thumbprints used to find the client, service and authority certificates.
        /// installCertificates overwrites all three with the thumbprints of the certificates it
        /// imports, and InstallCertificates treats any empty thumbprint as a reason to import.
        /// </summary>
        public string ClientCertThumbprint { get; set; }
        public string ServiceCertThumbprint { get; set; }
        public string AuthCertThumbprint { get; set; }
        /// <summary>
        /// Files imported by installCertificates: the client certificate goes into My and is opened
        /// with ClientCertificatePassword, the service certificate into TrustedPeople and the
        /// authority certificate into AuthRoot.
        /// </summary>
        public String ClientCertificatePathFilename { get; set; }
        public String ServiceCertificatePathFilename { get; set; }
        public String CertAuthCertificatePathFilename { get; set; }
        public String ClientCertificatePassword { get; set; }

        /// <summary>
        /// Set to true only at the end of a complete installCertificates run. The constructor sets
        /// it to false and nothing in this class sets it back.
        /// </summary>
        public bool CertificatesInstalled { get; private set; }

        /// <summary>
        /// Store location for every install, lookup and removal. It starts as CurrentUser and is
        /// not assigned anywhere else in this class, so installCertificates takes its standalone
        /// branch.
        /// </summary>
        private StoreLocation _defaultStoreLocation = StoreLocation.CurrentUser;

        public string EndpointURL { get; set; }
        /// <summary>
        /// Copied into the context of each outgoing request. ValidateSettings stops
        /// CheckInteroperability and DeclareSalaryDeferred when it is empty.
        /// </summary>
        public string MonitoringID { get; set; }
        /// <summary>
        /// Passed to each new proxy as its Online flag. When false, a null reply from a deferred
        /// send counts as success. The status polls and GetResultsFromSynchronizeContract set
        /// proxy.Online to true themselves and ignore this value.
        /// </summary>
        public bool Online { get; set; }
        /// <summary>
        /// Path of the XML file that both deferred sends load their request from through
        /// ElmUtils.DeclareSalaryDeferredRequestFromFile.
        /// </summary>
        public string RequestXmlFile { get; set; }
        /// <summary>
        /// Every schema validation message reported through the proxy's ValidationHandler, one per
        /// line. Messages build up over all calls on this instance, because this class never clears
        /// the builder.
        /// </summary>
        public string XSDValidationMessage { get { return xsdValidationMessage.ToString(); } }
        /// <summary>
        /// Job key from the last deferred send that got a reply. The status polls need it. The
        /// constructor sets it to an empty string, and a poll before any send stops with "Jobkey or
        /// Context empty".
        /// </summary>
        public string Jobkey { get; set; }
        /// <summary>
        /// XML form of the RequestContextType sent with the last answered deferred send. The status
        /// and result calls deserialize it back into the context they send.
        /// </summary>
        public string Context { get; set; }

        private StringBuilder xsdValidationMessage = new StringBuilder();

        private string xmlWritePath;
        /// <summary>
        /// Directory that GetElmProxy joins with RequestOutFileName and ResponseOutFileName. Each
        /// read checks the directory and creates it when it is missing. If no path was ever set,
        /// CreateDirectory gets null and throws ArgumentNullException. The current working
        /// directory is then stored in the field and returned, so later reads keep using it.
        /// </summary>
        public string XMLWritePath
        {
            get
            {
                try
                {
                    //We must validate the path and create it if necessary
                    if (!Directory.Exists(xmlWritePath)) { Directory.CreateDirectory(xmlWritePath); }
                }
                catch (ArgumentNullException ex)
                {
                    //No change so we assign to the current path
                    xmlWritePath = Directory.GetCurrentDirectory();
                    // The fallback is logged as a failure even though the property still returns a
                    // usable directory.
                    writeLog("XMLWritePath", false, "Directory Error", ex.Message);
                }
                return xmlWritePath;
            }
            set
            {
                // Trimmed so that surrounding spaces from configuration do not become part of the
                // directory name. The value must not be null, because it is trimmed directly.
                xmlWritePath = value.Trim();
            }
        }

        /// <summary>
        /// Bare file names for the request and response dumps. GetElmProxy gives them to the proxy
        /// as full paths under XMLWritePath.
        /// </summary>
        public string RequestOutFileName { get; set; }
        public string ResponseOutFileName { get; set; }
        
        //Used for tests
        private string umlautString = "ÄËÖÜÁÉÓÚÀÈÒÙÂÊÔÛ";
        /// <summary>
        /// Sent unchanged as UmlautString in the interoperability test request built by
        /// GetCheckInteroperabilityRequest.
        /// </summary>
        public string UmlautString { get { return umlautString; } set { umlautString = value; } }

        /// <summary>
        /// Sent unchanged as FirstOperand of the interoperability test request.
        /// </summary>
        private decimal firstOperand = 999000000000.00m;
        public decimal FirstOperand { get { return firstOperand; } set { firstOperand = value; } }

        private decimal secondOperand = 10.50m;
        /// <summary>
        /// The setter rounds to two decimals using Decimal.Round's default rule, which rounds a
        /// midpoint to the even digit. For example 10.505 becomes 10.50 and 10.515 becomes 10.52.
        /// </summary>
        public decimal SecondOperand { get { return secondOperand; } set { secondOperand = Decimal.Round(value,2); } }

        /// <summary>
        /// Write-only text input, parsed with the current culture. On success the parsed value goes
        /// straight into the field without the rounding that SecondOperand's setter applies, so
        /// "10.505" keeps three decimals. On failure the previous value stays.
        /// </summary>
        public string SecondOperandString { set { decimal parsedValue; secondOperand = Decimal.TryParse(value, out parsedValue) ? parsedValue : secondOperand; } }

        //Transmitter Logging
        public bool WriteXmlEnabled { get; set; }
        /// <summary>
        /// Directory part of LogPathFilename, cut at the last backslash. For example,
        /// C:\logs\run.log gives C:\logs. It is empty when no log file is set.
        /// </summary>
        private string logDirPath
        {
            get { return !String.IsNullOrEmpty(LogPathFilename) ? LogPathFilename.Substring(0, LogPathFilename.LastIndexOf(@"\")) : String.Empty; }   
        }
        /// <summary>
        /// Gates every writeLog call. The constructor sets it to false, so nothing is logged and no
        /// logger is created until a caller turns it on.
        /// </summary>
        public bool LogEnabled { get; set; }
        /// <summary>
        /// Read only once, when writeLog creates the logger. Changing it later does not move a
        /// logger that already exists.
        /// </summary>
        public string LogPathFilename { get; set; }

        /// <summary>
        /// Created lazily by the first writeLog call made while logging is enabled, and then reused
        /// for the life of this object.
        /// </summary>
        private ProcessLog logger;

        #endregion

        /// <summary>
        /// Defaults: proxy message logging through WriteXmlEnabled is on, process logging is off,
        /// certificates are not yet installed, and no job is held, so Jobkey and Context are empty
        /// rather than null.
        /// </summary>
        public Transmitter()
        {
            WriteXmlEnabled = true;
            LogEnabled = false;
            CertificatesInstalled = false;
            Jobkey = String.Empty;
            Context = String.Empty;
        }


        #region Public

        /// <summary>
        /// Ping
        /// </summary>
        public bool Ping()
        {
            // The proxy is built without client or service certificates, because the ping is sent
            // with no message protection.
            if (GetElmProxy(false))
            {
                if (proxy != null)
                {
                    // Overrides the EncryptAndSign level that GetElmProxy sets on every new proxy.
                    proxy.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                    PingRequest PingRequest = new PingRequest();
                    try 
                    {
                        // Only a non-null reply counts. A null reply falls through to return false
                        // without writing a log line.
                        PingResponse PingResponse = proxy.Ping(PingRequest);                    
                        if (PingResponse != null)
                        {
                            writeLog("Ping", true, "Ping operation successfully executed");
                            return true;
                        }
                    }
                    catch (System.ServiceModel.FaultException ex)
                    {
                        writeLog("Ping", false, "SOAPFault", ex.Message);
                    }
                    catch (System.Xml.Schema.XmlSchemaValidationException ex)
                    {
                        writeLog("Ping", false, "Validation Exception", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        writeLog("Ping", false, "Error occurs", ex.Message);
                    }
                }
            }
            // Reached when the proxy cannot be built, when the reply is null, or after any caught
            // exception.
            return false;
        }

        /// <summary>
        /// Send CheckInteroperability to the service
        /// </summary>
        public CheckInteroperabilityResponse CheckInteroperability()
        {
            // Stays null on every failure path, including invalid settings and proxy errors, so
            // callers tell failure from success by checking for null.
            CheckInteroperabilityResponse ciResp = null;
             // An empty MonitoringID stops the call before any proxy or certificate work is done.
             if (!ValidateSettings()) { writeLog("CheckInteroperability", false, "Settings not valid!");  return ciResp; }
             if (GetElmProxy(true))
             {
                // The interoperability test is sent encrypted and signed, unlike Ping.
                proxy.ProtectionLevel = ProtectionLevel.EncryptAndSign;
                // Built from the current UmlautString, FirstOperand, SecondOperand and
                // MonitoringID values, so callers change those properties before calling this.
                CheckInteroperabilityRequest CIRequest = GetCheckInteroperabilityRequest();
                try
                {
                    ciResp = proxy.CheckInteroperability(CIRequest);

                    // A null reply is logged as a failure and returned as null, the same as an
                    // exception.
                    if (ciResp != null)
                    {
                        writeLog("CheckInteroperability", true, "CheckInteroperability operation successfully executed");
                    }
                    else
                    {
                        writeLog("CheckInteroperability", false, "CheckInteroperability encountred an error");
                    }
                }
                catch (System.ServiceModel.FaultException ex)
                {    
                    writeLog("CheckInteroperability", false, "SOAPFault occurs", ex.Message);                    
                }
                catch (System.Xml.Schema.XmlSchemaValidationException ex)
                {                    
                    writeLog("CheckInteroperability", false, "XmlSchemaValidationException occurs", ex.Message);                    
                }
                catch (System.ServiceModel.Security.MessageSecurityException ex) {
                    writeLog("CheckInteroperability", false, "Security Error", ex.Message);                    
                }catch (Exception ex)
                {
                    writeLog("CheckInteroperability", false, "Error occurs", ex.Message);
                }                
             }
             else
             {
                 writeLog("CheckInteroperability", false, "Proxy Error");
             }
            return ciResp;
        }

        /// <summary>
        /// Loads the request from RequestXmlFile, writes MonitoringID into its context and sends
        /// it. On a reply it keeps the JobKey and the serialized request context for the status and
        /// contribution calls. ErrorMessage gets a short tag ("Validation", "Request" or
        /// "Communication") for setup failures, and the exception or fault text otherwise.
        /// </summary>
        public SendStatus DeclareSalaryDeferred()
        {
            SendStatus sendStatus = new SendStatus();
            // Fails with the tag "Validation" when MonitoringID is empty, before any proxy or
            // certificate work.
            if (!ValidateSettings()) { sendStatus.IsSuccessful = false; sendStatus.ErrorMessage = "Validation"; return sendStatus; }            
            // For now IsSuccessful only records whether the proxy could be built. Every branch
            // below sets it again.
            sendStatus.IsSuccessful = GetElmProxy(true);         
            if (sendStatus.IsSuccessful)
            {
                proxy.ProtectionLevel = ProtectionLevel.EncryptAndSign;
                try
                {
                    // The file is loaded inside the outer try, so errors while reading it reach
                    // the catch chain below.
                    DeclareSalaryDeferredRequest salaryDeclarationRequest = ElmUtils.DeclareSalaryDeferredRequestFromFile(RequestXmlFile);
                    salaryDeclarationRequest.RequestContext.MonitoringID = MonitoringID;

                    DeclareSalaryDeferredResponse response = null;
                    // Only MessageSecurityException is handled in this inner block. Every other
                    // exception from the call goes to the outer catch chain.
                    try
                    {
                        response = proxy.DeclareSalaryDeferred(salaryDeclarationRequest);
                        if (response != null)
                        {
                            // Jobkey and Context are stored only when the service replies. They
                            // are exactly what GetStatusFromDeclareSalaryDeferred and
                            // GetContributionsFromDeclareSalary read back.
                            Jobkey = response.JobKey;
                            // The request context is stored, not the response context, because the
                            // follow-up calls send it again as their own RequestContext.
                            Context = serializeObject2XmlString(salaryDeclarationRequest.RequestContext);
                            writeLog("DeclareSalaryDeferred", true, "DeclareSalary operation successfully executed");
                            sendStatus.IsSuccessful = true;
                        }
                        else if (!Online)
                        {
                            // With Online false, a null reply counts as success. Jobkey and
                            // Context keep their earlier values, so a later status poll either
                            // refers to the previous job or stops on empty values.
                            writeLog("DeclareSalaryDeferred", true, "Request successfully written!");
                            sendStatus.IsSuccessful = true;
                        }
                        else
                        {
                            // Online with no reply is a failure tagged "Request".
                            writeLog("DeclareSalaryDeferred", false, "Request error !");
                            sendStatus.IsSuccessful = false;
                            sendStatus.ErrorMessage = "Request";
                        }

                    }
                    catch (System.ServiceModel.Security.MessageSecurityException ex)
                    {
                        writeLog("DeclareSalaryDeferred", false, "Security Error", ex.Message);
                        sendStatus.IsSuccessful = false;
                        sendStatus.ErrorMessage = ex.Message;
                    }
                }
                catch (FaultException<SalaryDeclarationFaultType> ex)
                {
                    // Typed fault from the service. Its Error, Warning and Info parts are each
                    // formatted when present and then joined. Both getNotifications and AppendLine
                    // end with a newline, so the sections are separated by blank lines.
                    SalaryDeclarationFaultType fault = ex.Detail;
                    StringBuilder msgError = new StringBuilder();
                    if (fault.FaultState.Error != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Error, "Error"));
                    }
                    if (fault.FaultState.Warning != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Warning, "Warning"));
                    }
                    if (fault.FaultState.Info != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Info, "Info"));
                    }
                    // The joined notification text goes to the log as the message and to
                    // ErrorMessage for the caller.
                    writeLog("DeclareSalaryDeferred", false, "SalaryDeclarationFaultType occurs", msgError.ToString());
                    sendStatus.IsSuccessful = false;
                    sendStatus.ErrorMessage = msgError.ToString();
                }
                catch (FaultException<global::Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationCommon.SalaryDeclarationFaultType> ex)
                {
                    // Same handling for the fault detail type from the SalaryDeclarationCommon
                    // namespace. Its notifications resolve to the array overload of
                    // getNotifications.
                    global::Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationCommon.SalaryDeclarationFaultType fault = ex.Detail;
                    StringBuilder msgError = new StringBuilder();
                    if (fault.FaultState.Error != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Error, "Error"));
                    }
                    if (fault.FaultState.Warning != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Warning, "Warning"));
                    }
                    if (fault.FaultState.Info != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Info, "Info"));
                    }
                    writeLog("DeclareSalaryDeferred", false, "SalaryDeclarationFaultType occurs", msgError.ToString());
                    sendStatus.IsSuccessful = false;
                    sendStatus.ErrorMessage = msgError.ToString();
                }
                catch (FaultException ex)
                {
                    // This catch for untyped faults must stay after both FaultException<T>
                    // catches. C# rejects a more specific catch that comes after a more general
                    // one, and the typed details would otherwise never be read.
                    writeLog("DeclareSalaryDeferred", false, "SOAPFault occurs", ex.Message);
                    sendStatus.IsSuccessful = false;
                    sendStatus.ErrorMessage = ex.Message;
                }
                catch (System.Xml.Schema.XmlSchemaValidationException ex)
                {
                    // Schema problems found while handling the request land here, with the
                    // validator's message as ErrorMessage.
                    writeLog("DeclareSalaryDeferred", false, "Schema error", ex.Message);
                    sendStatus.IsSuccessful = false;
                    sendStatus.ErrorMessage = ex.Message;
                }
                catch (Exception ex)
                {
                    // The catch-all stops anything else from escaping this method and returns the
                    // exception message in ErrorMessage.
                    writeLog("DeclareSalaryDeferred", false, "Error occurs", ex.Message);
                    sendStatus.IsSuccessful = false;
                    sendStatus.ErrorMessage = ex.Message;
                }                        
            }else{
                // Proxy build failed. IsSuccessful is already false from the assignment above.
                sendStatus.ErrorMessage = "Communication";
            }
            return sendStatus;
        }

        /// <summary>
        /// Polls for the job started by DeclareSalaryDeferred, using Jobkey and the deserialized
        /// Context. On success it fills ResponseID, the serialized ResponseContext and
        /// PlausibilityState, and Finished. Otherwise it fills Error, and also SdFault for SOAP
        /// faults.
        /// </summary>
        public StatusResults GetStatusFromDeclareSalaryDeferred()
        {
            StatusResults stResult = new StatusResults();
            GetStatusFromDeclareSalaryDeferredRequest StatusRequest = null;
            if (GetElmProxy(true))
            {
                // Online is forced on for this proxy only. The Online property is not changed, so
                // the next GetElmProxy goes back to the configured value.
                proxy.Online = true;
                proxy.ProtectionLevel = ProtectionLevel.EncryptAndSign;
                // Both values must come from an earlier answered send or be set by the caller. If
                // either is empty, nothing is sent.
                if (!String.IsNullOrEmpty(Context) && !String.IsNullOrEmpty(Jobkey))
                {
                    // Context turns back into the RequestContextType that was sent with the
                    // original job, and it is sent again with the job key.
                    StatusRequest = new GetStatusFromDeclareSalaryDeferredRequest(
                        (RequestContextType)deserializeXmlString2Object(Context, typeof(RequestContextType)), Jobkey);

                    try
                    {
                        GetStatusFromDeclareSalaryDeferredResponse resp = null;
                        try
                        {
                            resp = proxy.GetStatusFromDeclareSalaryDeferred(StatusRequest);

                            // ResponseID is converted to text and trimmed. The whole response
                            // context and the plausibility state are kept as XML strings, so the
                            // caller needs no proxy types.
                            stResult.ResponseID = resp.ResponseContext.ResponseID.ToString().Trim();
                            stResult.Result = serializeObject2XmlString(resp.ResponseContext);
                            stResult.Plausibility = serializeObject2XmlString(resp.PlausibilityState);
                            // The service's JobFinished flag is copied unchanged into Finished.
                            stResult.Finished = resp.JobFinished;

                            writeLog("GetStatusFromDeclareSalaryDeferred", true, "Operation successfully executed");
                        }
                        catch (System.ServiceModel.Security.MessageSecurityException ex)
                        {
                            // A security error while polling fills only Error, not SdFault.
                            stResult.Error = ex.Message;
                            writeLog("GetStatusFromDeclareSalaryDeferred", false, "Security Error", ex.Message);
                        }
                    }catch (FaultException<SalaryDeclarationFaultType> ex)
                    {
                        SalaryDeclarationFaultType fault = ex.Detail;
                        StringBuilder msgError = new StringBuilder();
                        if (fault.FaultState.Error != null)
                        {
                            msgError.AppendLine(getNotifications(fault.FaultState.Error, "Error"));
                        }
                        if (fault.FaultState.Warning != null)
                        {
                            msgError.AppendLine(getNotifications(fault.FaultState.Warning, "Warning"));
                        }
                        if (fault.FaultState.Info != null)
                        {
                            msgError.AppendLine(getNotifications(fault.FaultState.Info, "Info"));
                        }
                        writeLog("GetStatusFromDeclareSalaryDeferred", false, "SalaryDeclarationFaultType occurs", msgError.ToString());
                        // SdFault and Error both get the formatted notification text, so callers
                        // can tell service faults from local errors by checking SdFault.
                        stResult.SdFault = stResult.Error = msgError.ToString();
                    }
                    catch (FaultException<global::Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationCommon.SalaryDeclarationFaultType> ex)
                    {
                        global::Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationCommon.SalaryDeclarationFaultType fault = ex.Detail;
                        StringBuilder msgError = new StringBuilder();
                        if (fault.FaultState.Error != null)
                        {
                            msgError.AppendLine(getNotifications(fault.FaultState.Error, "Error"));
                        }
                        if (fault.FaultState.Warning != null)
                        {
                            msgError.AppendLine(getNotifications(fault.FaultState.Warning, "Warning"));
                        }
                        if (fault.FaultState.Info != null)
                        {
                            msgError.AppendLine(getNotifications(fault.FaultState.Info, "Info"));
                        }
                        writeLog("GetStatusFromDeclareSalaryDeferred", false, "SalaryDeclarationFaultType occurs", msgError.ToString());
                        stResult.SdFault = stResult.Error = msgError.ToString();
                    } catch (FaultException ex)
                    {
                        // Untyped SOAP faults also fill SdFault. The schema and catch-all branches
                        // below fill only Error.
                        stResult.Error = ex.Message;
                        stResult.SdFault = ex.Message;
                        writeLog("GetStatusFromDeclareSalaryDeferred", false, "soapfault", stResult.SdFault);
                    }
                    catch (System.Xml.Schema.XmlSchemaValidationException ex)
                    {
                        stResult.Error = ex.Message;
                        writeLog("GetStatusFromDeclareSalaryDeferred", false, "Schema error", stResult.Error);
                    }
                    catch (Exception ex)
                    {
                        stResult.Error = ex.Message;
                        writeLog("GetStatusFromDeclareSalaryDeferred", false, "Error occurs", ex.Message);
                    }
                }else
                {
                    // Nothing is sent, and the error text names the missing precondition.
                    stResult.Error = "Jobkey or Context empty";
                    writeLog("GetStatusFromDeclareSalaryDeferred", false, stResult.Error);
                }
            }else
            {
                // No request was attempted, because GetElmProxy failed and already logged the
                // reason.
                stResult.Error  = "Proxy error!";
                writeLog("GetStatusFromDeclareSalaryDeferred", false, stResult.Error);
            }
            return stResult;
        }

        /// <summary>
        /// Asks for the contribution result of the declared job. It sends the stored Context and a
        /// BVGLPP identification built from the four arguments, and maps the reply through
        /// CheckContributionResult. If the proxy cannot be built, the freshly constructed
        /// TransmissionResult is returned with no Error text.
        /// </summary>
        public TransmissionResult GetContributionsFromDeclareSalary(string contractIdentity, string insuranceID, string key, string pwd)
        {
            TransmissionResult transResult = new TransmissionResult();
            
            if (GetElmProxy(true))
            {
                proxy.ProtectionLevel = ProtectionLevel.EncryptAndSign;
                try
                {
                    GetContributionsFromDeclareSalaryRequest receiptRequest = new GetContributionsFromDeclareSalaryRequest();
                    // An empty Context deserializes to null, so the request then goes out without
                    // a RequestContext.
                    receiptRequest.RequestContext = (RequestContextType)deserializeXmlString2Object(Context, typeof(RequestContextType));
                    // The credentials are placed only in the request's domain identification. They
                    // are not stored on this object.
                    receiptRequest.Domain = new DomainIdentificationType {Item = new BVGLPPIdentificationType {
                        ContractIdentity=contractIdentity,
                        InsuranceID =insuranceID,
                        Key = key,
                        Password = pwd
                    }};
                    GetContributionsFromDeclareSalaryResponse resp = null;
                    try
                    {
                        resp = proxy.GetContributionsFromDeclareSalary(receiptRequest);

                        // transResult is replaced with the mapped result, so it carries only what
                        // CheckContributionResult sets.
                        transResult = CheckContributionResult(resp);
                    }
                    catch (System.ServiceModel.Security.MessageSecurityException ex)
                    {
                        transResult.Error = ex.Message;
                        writeLog("GetContributionsFromDeclareSalary", false, "Security Error", ex.Message);
                    }

                }
                catch (FaultException<SalaryDeclarationFaultType> ex)
                {
                    SalaryDeclarationFaultType fault = ex.Detail;
                    StringBuilder msgError = new StringBuilder();
                    if (fault.FaultState.Error != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Error, "Error"));
                    }
                    if (fault.FaultState.Warning != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Warning, "Warning"));
                    }
                    if (fault.FaultState.Info != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Info, "Info"));
                    }
                    writeLog("GetContributionsFromDeclareSalary", false, "SalaryDeclarationFaultType occurs", msgError.ToString());
                    // Service faults fill both SdFault and Error, the same pattern the status
                    // polls use.
                    transResult.SdFault =  transResult.Error = msgError.ToString();
                }
                catch (FaultException<global::Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationCommon.SalaryDeclarationFaultType> ex)
                {
                    global::Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationCommon.SalaryDeclarationFaultType fault = ex.Detail;
                    StringBuilder msgError = new StringBuilder();
                    if (fault.FaultState.Error != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Error, "Error"));
                    }
                    if (fault.FaultState.Warning != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Warning, "Warning"));
                    }
                    if (fault.FaultState.Info != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Info, "Info"));
                    }
                    writeLog("DeclareSalaryDeferred", false, "SalaryDeclarationFaultType occurs", msgError.ToString());
                    transResult.IsSuccessful = false;
                    transResult.Error = transResult.SdFault = msgError.ToString();
                }
                catch (FaultException ex)
                {
                    // Untyped SOAP faults set both fields. The schema and catch-all branches below
                    // set only Error.
                    transResult.Error = ex.Message;
                    transResult.SdFault = ex.Message;
                    writeLog("GetContributionsFromDeclareSalary", false, "SoapFault", transResult.SdFault);
                }
                catch (System.Xml.Schema.XmlSchemaValidationException ex)
                {
                    transResult.Error = ex.Message;
                    writeLog("DeclareSalaryDeferred", false, "Schema error", transResult.Error);
                }
                catch (Exception ex)
                {
                    transResult.Error = ex.Message;
                    writeLog("GetContributionsFromDeclareSalary", false, "Exception occurs", transResult.Error);
                }
            }
            return transResult;
        }

        #region GetContribution result process
        /// <summary>
        /// Maps the BVGLPP part of the reply to a TransmissionResult by the exact runtime type of
        /// its Item. SuccessType gives IsSuccessful and Success; ProcessingType gives Processing
        /// and copies the expected availability; CompletionReleaseIsMissingType and
        /// ErrorResponseType set their own states. A null reply, a null BVGLPP part or an Item of
        /// any other type leaves the default result.
        /// </summary>
        private TransmissionResult CheckContributionResult(GetContributionsFromDeclareSalaryResponse gcfdsr)
        {
            TransmissionResult transResult = new TransmissionResult();

            if (gcfdsr != null)
            {
                if (gcfdsr.SalaryResult.BVGLPP != null)
                {
                    BVGLPPSalaryResultType fdsResp = gcfdsr.SalaryResult.BVGLPP;
                    // The check uses GetType() equality, so a subclass of one of these types would
                    // match none of the branches.
                    if (fdsResp.Item.GetType() == typeof(SuccessType))
                    {
                        transResult.IsSuccessful = true;
                        transResult.ResultState = TransmissionResultState.Success;
                        writeLog("GetContributionsFromDeclareSalary", true);
                    }
                    else if (fdsResp.Item.GetType() == typeof(ProcessingType))
                    {
                        ProcessingType processingResp = (ProcessingType)fdsResp.Item;
                        transResult.IsSuccessful = false;
                        transResult.ResultState = TransmissionResultState.Processing;
                        // The assignment inside the condition copies the Specified flag and tests
                        // it in one step, so the date is copied only when the service supplied
                        // one.
                        if (transResult.ExpectedAvailabilitySpecified = processingResp.ExpectedAvailabilitySpecified)
                            transResult.ExpectedAvailability = processingResp.ExpectedAvailability;
                        // The date is printed in the current culture's short date format, or as
                        // [Unknown] when the service gave none.
                        writeLog("GetContributionsFromDeclareSalary", false, "Processing", String.Format("Available the {0}",
                            transResult.ExpectedAvailabilitySpecified ? transResult.ExpectedAvailability.ToShortDateString() : "[Unknown]"));
                    }
                    else if (fdsResp.Item.GetType() == typeof(CompletionReleaseIsMissingType))
                    {
                        transResult.IsSuccessful = false;
                        transResult.ResultState = TransmissionResultState.CompletionReleaseMissing;
                        writeLog("GetContributionsFromDeclareSalary", false, "CompletionReleaseIsMissing");
                    }
                    else if (fdsResp.Item.GetType() == typeof(ErrorResponseType))
                    {
                        ErrorResponseType error = (ErrorResponseType)fdsResp.Item;
                        transResult.IsSuccessful = false;
                        transResult.ResultState = TransmissionResultState.Error;
                        // The end-user text becomes Error. The detail text goes only to the log,
                        // where it is passed as the result column.
                        transResult.Error = error.EndUserInformation;
                        writeLog("GetContributionsFromDeclareSalary", false, error.DetailInformation, transResult.Error);
                    }
                }
            }
           
            return transResult;
        }

        #endregion

        /// <summary>
        /// Send SynchronizeContract to the service
        /// </summary>
        public SendStatus SychronizeContractDeferred()
        {
            // Sends a contract synchronization built from the same request file format as
            // DeclareSalaryDeferred. Job, RequestContext, SalaryDeclaration and Substitution are
            // copied into a SynchronizeContractDeferredRequest. On a reply, Jobkey and Context are
            // replaced just as for a salary declaration, so the two deferred flows share one job
            // slot.
            SendStatus sendStatus = new SendStatus();
            
            if (GetElmProxy(true))
            {
                try
                {
                    proxy.ProtectionLevel = ProtectionLevel.EncryptAndSign;
                    DeclareSalaryDeferredRequest salaryDeclarationRequest = ElmUtils.DeclareSalaryDeferredRequestFromFile(RequestXmlFile);

                    SynchronizeContractDeferredRequest SCRequest = new SynchronizeContractDeferredRequest
                    {
                        Job = salaryDeclarationRequest.Job,
                        RequestContext = salaryDeclarationRequest.RequestContext,
                        SalaryDeclaration = salaryDeclarationRequest.SalaryDeclaration,
                        Substitution = salaryDeclarationRequest.Substitution
                    };
                    // MonitoringID is written after the copy, into the context that is actually
                    // sent and later stored in Context.
                    SCRequest.RequestContext.MonitoringID = MonitoringID;
                    SynchronizeContractDeferredResponse response = null;
                    try
                    {
                        response = proxy.SynchronizeContract(SCRequest);
                        if (response != null)
                        {
                            // These values are what GetStatusFromSynchronizeContractDeferred and
                            // GetResultsFromSynchronizeContract read.
                            Jobkey = response.JobKey;
                            Context = serializeObject2XmlString(SCRequest.RequestContext);
                            writeLog("SychronizeContractDeferred", true, "SychronizeContract operation successfully executed");
                            sendStatus.IsSuccessful = true;

                        }
                        else if (!Online)
                        {
                            // With Online false, a null reply counts as success and the stored job
                            // is left unchanged.
                            writeLog("SychronizeContractDeferred", true, "Request successfully written!");
                            sendStatus.IsSuccessful = true;
                        }
                        else
                        {
                            writeLog("SychronizeContractDeferred", false, "Request error !");
                            sendStatus.IsSuccessful = false;
                            sendStatus.ErrorMessage = "Request";
                        }
                    }
                    catch (System.ServiceModel.Security.MessageSecurityException ex)
                    {
                        writeLog("SychronizeContractDeferred", false, "Security Error", ex.Message);
                        sendStatus.IsSuccessful = false;
                        sendStatus.ErrorMessage = ex.Message;
                    }
                }
                catch (FaultException<SalaryDeclarationFaultType> ex)
                {
                    SalaryDeclarationFaultType fault = ex.Detail;
                    StringBuilder msgError = new StringBuilder();
                    if (fault.FaultState.Error != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Error, "Error"));
                    }
                    if (fault.FaultState.Warning != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Warning, "Warning"));
                    }
                    if (fault.FaultState.Info != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Info, "Info"));
                    }
                    writeLog("SychronizeContractDeferred", false, "SalaryDeclarationFaultType occurs", msgError.ToString());
                    sendStatus.IsSuccessful = false;
                    sendStatus.ErrorMessage = msgError.ToString();
                }
                catch (FaultException<global::Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationCommon.SalaryDeclarationFaultType> ex)
                {
                    global::Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationCommon.SalaryDeclarationFaultType fault = ex.Detail;
                    StringBuilder msgError = new StringBuilder();
                    if (fault.FaultState.Error != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Error, "Error"));
                    }
                    if (fault.FaultState.Warning != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Warning, "Warning"));
                    }
                    if (fault.FaultState.Info != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Info, "Info"));
                    }
                    writeLog("DeclareSalaryDeferred", false, "SalaryDeclarationFaultType occurs", msgError.ToString());
                    sendStatus.IsSuccessful = false;
                    sendStatus.ErrorMessage = msgError.ToString();
                }
                catch (FaultException ex)
                {
                    writeLog("SychronizeContractDeferred", false, "SOAPFault occurs", ex.Message);
                    sendStatus.IsSuccessful = false;
                    sendStatus.ErrorMessage = ex.Message;
                }
                catch (MessageSecurityException ex)
                {
                    // Catches security exceptions raised outside the inner try. Ones thrown by the
                    // call itself are already handled there.
                    writeLog("SychronizeContractDeferred", false, "Security Error", ex.Message);
                    sendStatus.IsSuccessful = false;
                    sendStatus.ErrorMessage = ex.Message;
                }
                catch (XmlSchemaValidationException ex)
                {
                    writeLog("SychronizeContractDeferred", false, "Schema error", ex.Message);
                    sendStatus.IsSuccessful = false;
                    sendStatus.ErrorMessage = ex.Message;
                }
                catch (Exception ex)
                {
                    writeLog("SychronizeContractDeferred", false, "Error occurs", ex.Message);
                    sendStatus.IsSuccessful = false;
                    sendStatus.ErrorMessage = ex.Message;
                }
                
            }else
            {
                // Proxy build failed. The same "Communication" tag as DeclareSalaryDeferred is
                // returned.
                sendStatus.IsSuccessful = false;
                sendStatus.ErrorMessage = "Communication";
            }
            return sendStatus;
        }

        /// <summary>
        /// Same polling as GetStatusFromDeclareSalaryDeferred, but for the synchronization job. It
        /// reads the same Jobkey and Context, so the last deferred send of either kind decides
        /// which job is polled.
        /// </summary>
        public StatusResults GetStatusFromSynchronizeContractDeferred()
        {
            StatusResults stResult = new StatusResults();
            if (GetElmProxy(true))
            {
                // Forced online for this proxy only, as in the salary status poll.
                proxy.Online = true;
                proxy.ProtectionLevel = ProtectionLevel.EncryptAndSign;
                if (!String.IsNullOrEmpty(Context) && !String.IsNullOrEmpty(Jobkey))
                {
                    GetStatusFromSynchronizeContractDeferredRequest StatusRequest = new GetStatusFromSynchronizeContractDeferredRequest(
                        (RequestContextType)deserializeXmlString2Object(Context, typeof(RequestContextType)), Jobkey);
                    try
                    {
                        GetStatusFromSynchronizeContractDeferredResponse resp = null;
                        try
                        {
                            resp = proxy.GetStatusFromSynchronizeContractDeferred(StatusRequest);

                            // Fields are filled exactly as in the salary status poll, so callers
                            // can treat both StatusResults the same way.
                            stResult.ResponseID = resp.ResponseContext.ResponseID.ToString().Trim();
                            stResult.Result = serializeObject2XmlString(resp.ResponseContext);
                            stResult.Plausibility = serializeObject2XmlString(resp.PlausibilityState);
                            stResult.Finished = resp.JobFinished;

                            writeLog("GetStatusFromSynchronizeContractDeferred", true, "Operation successfully executed");
                        }
                        catch (System.ServiceModel.Security.MessageSecurityException ex)
                        {
                            stResult.Error = ex.Message;
                            writeLog("GetStatusFromSynchronizeContractDeferred", false, "Security Error", ex.Message);
                        }
                    }
                    catch (FaultException<SalaryDeclarationFaultType> ex)
                    {
                        SalaryDeclarationFaultType fault = ex.Detail;
                        StringBuilder msgError = new StringBuilder();
                        if (fault.FaultState.Error != null)
                        {
                            msgError.AppendLine(getNotifications(fault.FaultState.Error, "Error"));
                        }
                        if (fault.FaultState.Warning != null)
                        {
                            msgError.AppendLine(getNotifications(fault.FaultState.Warning, "Warning"));
                        }
                        if (fault.FaultState.Info != null)
                        {
                            msgError.AppendLine(getNotifications(fault.FaultState.Info, "Info"));
                        }
                        writeLog("GetStatusFromSynchronizeContractDeferred", false, "SalaryDeclarationFaultType occurs", msgError.ToString());
                        // Service faults fill both SdFault and Error.
                        stResult.SdFault = stResult.Error = msgError.ToString();
                    }
                    catch (FaultException<global::Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationCommon.SalaryDeclarationFaultType> ex)
                    {
                        global::Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationCommon.SalaryDeclarationFaultType fault = ex.Detail;
                        StringBuilder msgError = new StringBuilder();
                        if (fault.FaultState.Error != null)
                        {
                            msgError.AppendLine(getNotifications(fault.FaultState.Error, "Error"));
                        }
                        if (fault.FaultState.Warning != null)
                        {
                            msgError.AppendLine(getNotifications(fault.FaultState.Warning, "Warning"));
                        }
                        if (fault.FaultState.Info != null)
                        {
                            msgError.AppendLine(getNotifications(fault.FaultState.Info, "Info"));
                        }
                        writeLog("GetStatusFromSynchronizeContractDeferred", false, "SalaryDeclarationFaultType occurs", msgError.ToString());
                        stResult.SdFault = stResult.Error = msgError.ToString();
                    }
                    catch (FaultException ex)
                    {
                        stResult.Error = ex.Message;
                        stResult.SdFault = ex.Message;
                        writeLog("GetStatusFromSynchronizeContractDeferred", false, "SoapFault", stResult.SdFault);
                    }
                    catch (XmlSchemaValidationException ex)
                    {
                        writeLog("GetStatusFromSynchronizeContractDeferred", false, "Schema error", ex.Message);
                        stResult.Error = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        stResult.Error = ex.Message;
                        writeLog("GetStatusFromSynchronizeContractDeferred", false, "Error occurs", ex.Message);
                    }
                }
                else
                {
                    stResult.Error = "Jobkey or Context empty";
                    writeLog("GetStatusFromSynchronizeContractDeferred", false, stResult.Error);
                }
            }else
            {
                stResult.Error = "Proxy error!";
                writeLog("GetStatusFromSynchronizeContractDeferred", false, stResult.Error);
            }
            return stResult;
        }

        /// <summary>
        /// Fetches the synchronization result for the stored Context with the given BVGLPP
        /// credentials and maps it through CheckSynchronizeContractResult. A failed proxy build
        /// returns the default result with no Error text.
        /// </summary>
        public TransmissionResult GetResultsFromSynchronizeContract(string contractIdentity, string insuranceID, string key, string pwd)
        {
            TransmissionResult transResult = new TransmissionResult();
            if (GetElmProxy(true))
            {
                // A result can only come from a live response, so this call goes online whatever
                // the Online setting.
                proxy.Online = true;
                proxy.ProtectionLevel = ProtectionLevel.EncryptAndSign;
                try
                {
                    GetResultFromSynchronizeContractRequest grfscRequest = new GetResultFromSynchronizeContractRequest();
                    // An empty Context gives a null RequestContext here, as in
                    // GetContributionsFromDeclareSalary.
                    grfscRequest.RequestContext = (RequestContextType)deserializeXmlString2Object(Context, typeof(RequestContextType));
                    grfscRequest.Domain = new DomainIdentificationType {
                        Item = new BVGLPPIdentificationType {
                            ContractIdentity=contractIdentity,
                            InsuranceID =insuranceID,
                            Key = key,
                            Password = pwd}
                    };

                    GetResultFromSynchronizeContractResponse grfscResp = null;
                    try
                    {
                        grfscResp = proxy.GetResultFromSynchronizeContract(grfscRequest);

                        // The mapped result replaces transResult completely.
                        transResult = CheckSynchronizeContractResult(grfscResp);

                    }
                    catch (System.ServiceModel.Security.MessageSecurityException ex)
                    {
                        transResult.Error = ex.Message;
                        writeLog("GetResultsFromSynchronizeContract", false, "Security Error", ex.Message);
                    }
                }
                catch (FaultException<SalaryDeclarationFaultType> ex)
                {
                    SalaryDeclarationFaultType fault = ex.Detail;
                    StringBuilder msgError = new StringBuilder();
                    if (fault.FaultState.Error != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Error, "Error"));
                    }
                    if (fault.FaultState.Warning != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Warning, "Warning"));
                    }
                    if (fault.FaultState.Info != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Info, "Info"));
                    }
                    writeLog("GetResultsFromSynchronizeContract", false, "SalaryDeclarationFaultType occurs", msgError.ToString());
                    // Service faults fill both SdFault and Error.
                    transResult.SdFault = transResult.Error = msgError.ToString();
                }
                catch (FaultException<global::Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationCommon.SalaryDeclarationFaultType> ex)
                {
                    global::Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationCommon.SalaryDeclarationFaultType fault = ex.Detail;
                    StringBuilder msgError = new StringBuilder();
                    if (fault.FaultState.Error != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Error, "Error"));
                    }
                    if (fault.FaultState.Warning != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Warning, "Warning"));
                    }
                    if (fault.FaultState.Info != null)
                    {
                        msgError.AppendLine(getNotifications(fault.FaultState.Info, "Info"));
                    }
                    writeLog("GetResultsFromSynchronizeContract", false, "SalaryDeclarationFaultType occurs", msgError.ToString());
                    transResult.SdFault = transResult.Error = msgError.ToString();
                }
                catch (FaultException ex)
                {
                    // Untyped SOAP faults set both fields. The branches below set only Error.
                    transResult.Error = ex.Message;
                    transResult.SdFault = ex.Message;
                    writeLog("GetResultsFromSynchronizeContract", false, "SoapFault", transResult.SdFault);
                }
                catch (System.Xml.Schema.XmlSchemaValidationException ex)
                {
                    writeLog("GetResultsFromSynchronizeContract", false, "Schema error", ex.Message);
                    transResult.Error = ex.Message;
                }
                catch (Exception ex)
                {
                    transResult.Error = ex.Message;
                    writeLog("GetResultsFromSynchronizeContract", false, "Exception occurs", transResult.Error);
                }
            }
            return transResult;
        }

        #region sync result process

        /// <summary>
        /// Same mapping by exact Item type as CheckContributionResult, applied to the
        /// synchronization result. A null reply, a null BVGLPP part or an unknown Item type returns
        /// the default result.
        /// </summary>
        private TransmissionResult CheckSynchronizeContractResult(GetResultFromSynchronizeContractResponse grfscResp)
        {
            TransmissionResult transResult = new TransmissionResult();
            if (grfscResp != null)
            {
                if (grfscResp.SalaryResult.BVGLPP != null)
                {
                    BVGLPPSalaryResultType fdsResp = grfscResp.SalaryResult.BVGLPP;
                    if (fdsResp.Item.GetType() == typeof(SuccessType))
                    {
                        transResult.IsSuccessful = true;
                        transResult.ResultState = TransmissionResultState.Success;
                        writeLog("GetContributionsFromDeclareSalary", true);
                    }
                    else if (fdsResp.Item.GetType() == typeof(ProcessingType))
                    {
                        ProcessingType processingResp = (ProcessingType)fdsResp.Item;
                        transResult.IsSuccessful = false;
                        transResult.ResultState = TransmissionResultState.Processing;
                        // Copies and tests the Specified flag in one step, so ExpectedAvailability
                        // is set only when the service gave a date.
                        if (transResult.ExpectedAvailabilitySpecified = processingResp.ExpectedAvailabilitySpecified)
                            transResult.ExpectedAvailability = processingResp.ExpectedAvailability;
                        writeLog("GetContributionsFromDeclareSalary", false, "Processing", String.Format("Available the {0}",
                            transResult.ExpectedAvailabilitySpecified ? transResult.ExpectedAvailability.ToShortDateString() : "[Unknown]"));
                    }
                    else if (fdsResp.Item.GetType() == typeof(CompletionReleaseIsMissingType))
                    {
                        transResult.IsSuccessful = false;
                        transResult.ResultState = TransmissionResultState.CompletionReleaseMissing;
                        writeLog("GetContributionsFromDeclareSalary", false, "CompletionReleaseIsMissing");
                    }
                    else if (fdsResp.Item.GetType() == typeof(ErrorResponseType))
                    {
                        ErrorResponseType error = (ErrorResponseType)fdsResp.Item;
                        transResult.IsSuccessful = false;
                        transResult.ResultState = TransmissionResultState.Error;
                        // The end-user text is returned, and the detail text is only logged.
                        transResult.Error = error.EndUserInformation;
                        writeLog("GetContributionsFromDeclareSalary", false, error.DetailInformation, transResult.Error);
                    }
                }
            }
         
            return transResult;
        }

        #endregion

        #endregion

        #region Private


        //Used by others functions to communicate with the web service
        private ElmProxy proxy;

        /// <summary>
        /// Build a proxy to communicate with the web service
        /// </summary>
        private bool GetElmProxy(bool useCertificate=true)
        {

            try
            {
                // A new proxy is built on every call. Property changes on this object take effect
                // at the next operation, and protection or Online overrides from an earlier
                // operation do not carry over.
                proxy = new ElmProxy();
                proxy.ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign;
                // Each schema validation message is both added to XSDValidationMessage and logged.
                // Validation problems do not stop the call from here.
                proxy.ValidationHandler = delegate(object sender, ValidationEventArgs args)
                {
                    xsdValidationMessage.AppendLine(args.Message);
                    writeLog("GetElmProxy", false, "ValidationHandler Errors", args.Message);
                };
                // WriteXmlEnabled decides whether the proxy records its messages, using the
                // request and response file names set at the end of this method.
                proxy.LogMessages = WriteXmlEnabled;
                proxy.Online = Online;
                // With false, the stores are changed only when a thumbprint is empty or a
                // certificate is missing. The result is not checked, and the proxy build continues
                // either way.
                InstallCertificates(false);
                if (useCertificate)
                {
                    // Both certificates are looked up by thumbprint in the same stores that
                    // installCertificates writes to, and with the thumbprints it may just have
                    // replaced.
                    proxy.SetClientCertificate(_defaultStoreLocation, StoreName.My, X509FindType.FindByThumbprint, ClientCertThumbprint);
                    proxy.SetServiceCertificate(_defaultStoreLocation, StoreName.TrustedPeople, X509FindType.FindByThumbprint, ServiceCertThumbprint);
                }
                if (!String.IsNullOrEmpty(EndpointURL))
                {
                    proxy.Uri = new UriBuilder(EndpointURL).Uri;
                }
                else
                {
                    writeLog("GetElmProxy", false, "No endpoint defined");
                    // Without an endpoint, the new proxy stays in the field but is reported as
                    // unusable.
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception while building the proxy, setting certificates or parsing the
                // endpoint makes the build fail. The message is only logged.
                writeLog("GetElmProxy", false, "Error Occurs", ex.Message);
                return false;
            }


            //Set XMLFilePath and manage "create Path if doesn't exists" (lazy)
            proxy.RequestFilename = Path.Combine(XMLWritePath, RequestOutFileName);
            try
            {
                // Each read of XMLWritePath checks the directory again and creates it if needed.
                proxy.ResponseFilename = Path.Combine(XMLWritePath, ResponseOutFileName);
            }
            catch (Exception ex) {
                // A failure here makes every operation that called GetElmProxy report a proxy or
                // communication error.
                writeLog("GetElmProxy", false, String.Format("Could not set the Response Filename as {0}\\{1}", XMLWritePath, ResponseOutFileName),ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// For Development test
        /// </summary>
        private CheckInteroperabilityRequest GetCheckInteroperabilityRequest()
        {
            // Test payload for CheckInteroperability, built from the test properties at call time.
            CheckInteroperabilityRequest CIRequest = new CheckInteroperabilityRequest();

            //The request to send
            CIRequest.UmlautString = UmlautString;
            CIRequest.FirstOperand = FirstOperand;
            CIRequest.SecondOperand = SecondOperand;
            // Local time from DateTime.Now, not UTC.
            CIRequest.SystemDateTime = DateTime.Now;
            CIRequest.MonitoringID = MonitoringID;

            return CIRequest;
        }

        #region ***** Certificates management

        /// <summary>
        /// Decides whether to remove and re-import the three certificates. With all thumbprints
        /// set, all certificates present and forceInstall false, nothing changes. The same state
        /// with forceInstall true removes them and imports the files again. Any empty thumbprint
        /// always causes an import, with removal first only when forceInstall is true. Returns
        /// false only when an import was tried and failed.
        /// </summary>
        public bool InstallCertificates(bool forceInstall)
        {
            bool installCertificate = forceInstall;
            bool uninstallCertificate = forceInstall;
            bool clientCertThExist = false;
            bool serviceCertThExist = false;
            bool authCertThExist = false;
            // The existence checks run only when all three thumbprints are known. Otherwise there
            // is nothing to look up and an import follows.
            if (!String.IsNullOrEmpty(ClientCertThumbprint) && !String.IsNullOrEmpty(ServiceCertThumbprint) && !String.IsNullOrEmpty(AuthCertThumbprint))
            {
                clientCertThExist = clientCertificateExist();
                serviceCertThExist = serviceCertificatExist();
                authCertThExist = authCertificatExist();

                // Any missing certificate forces an import even without forceInstall. For example,
                // client present but service missing gives install true.
                installCertificate = (!clientCertThExist || !serviceCertThExist || !authCertThExist) ? true : forceInstall;
                // Removal happens only when forced and at least one certificate exists, so a
                // forced run on empty stores just imports.
                uninstallCertificate = forceInstall && (clientCertThExist || serviceCertThExist || authCertThExist);
            }
            else {
                installCertificate = true;
            }
            
            if (uninstallCertificate)
            {
                // The result is not checked, and the import goes ahead even if removal failed.
                uninstallCertificates();
            }

            if (installCertificate)
            {
                if (!installCertificates())
                {
                    writeLog("InstallCertificates", false, "Can't Install the Certificates", String.Format("ForceInstall : {0}",forceInstall));
                    // The result of the removal step does not affect this return value.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the certificates matching the current thumbprints from My, TrustedPeople and
        /// AuthRoot. Each one is found through findCertificate and removed through a separate store
        /// opened for writing. Certificates that are not found are skipped.
        /// </summary>
        private bool uninstallCertificates()
        {
            X509Store store = new X509Store(StoreName.My, _defaultStoreLocation);
            X509Store serviceStore = new X509Store(StoreName.TrustedPeople, _defaultStoreLocation);
            X509Store authStore = new X509Store(StoreName.AuthRoot, _defaultStoreLocation);

            store.Open(OpenFlags.ReadWrite);
            serviceStore.Open(OpenFlags.ReadWrite);
            authStore.Open(OpenFlags.ReadWrite);
            try
            {
                // A certificate found in one X509Store instance can be removed through another
                // instance open on the same store, because removal matches on the certificate and
                // not on the object.
                X509Certificate2 clientCertificate = findCertificate(StoreName.My, _defaultStoreLocation, X509FindType.FindByThumbprint, ClientCertThumbprint);
                if (clientCertificate != null)
                {
                    store.Remove(clientCertificate);
                }

                X509Certificate2 serviceCertificate = findCertificate(StoreName.TrustedPeople, _defaultStoreLocation, X509FindType.FindByThumbprint, ServiceCertThumbprint);
                if (serviceCertificate != null)
                {
                    serviceStore.Remove(serviceCertificate);
                }

                X509Certificate2 authCertificate = findCertificate(StoreName.AuthRoot, _defaultStoreLocation, X509FindType.FindByThumbprint, AuthCertThumbprint);
                if (authCertificate != null)
                {
                    authStore.Remove(authCertificate);
                }
                // Counts as success even when none of the three certificates was found.
                writeLog("UninstallCertificates", true, "Operation successfully executed");
                return true;
            }
            catch (Exception ex)
            {
                writeLog("UninstallCertificates", false, "Error occurs", ex.Message);
            }
            finally
            {
                store.Close();
                serviceStore.Close();
            }
            return false;
        }

        /// <summary>
        /// The client certificate counts as present only if it is found by thumbprint and has a
        /// private key. A certificate without a key makes InstallCertificates import the file
        /// again.
        /// </summary>
        private bool clientCertificateExist()
        {
            if (!String.IsNullOrEmpty(ClientCertThumbprint))
            {
                X509Store store = new X509Store(StoreName.My, _defaultStoreLocation);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2 clientCertificate = findCertificate(StoreName.My, _defaultStoreLocation, X509FindType.FindByThumbprint, ClientCertThumbprint);
                store.Close();
                if (clientCertificate == null)
                {
                    return false;
                }
                if (!clientCertificate.HasPrivateKey)
                {
                    writeLog("clientCertificateExist", false, "Client certificate has no private key associated");
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Present means found by thumbprint in TrustedPeople. No private key is needed for the
        /// service certificate.
        /// </summary>
        private bool serviceCertificatExist()
        {
            if (!String.IsNullOrEmpty(ServiceCertThumbprint))
            {
                X509Store store = new X509Store(StoreName.TrustedPeople, _defaultStoreLocation);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2 serviceCertificate = findCertificate(StoreName.TrustedPeople, _defaultStoreLocation, X509FindType.FindByThumbprint, ServiceCertThumbprint);
                store.Close();

                if (serviceCertificate == null)
                {
                    writeLog("serviceCertificatExist", false, "Service certificate doesn't exist");
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same check for the authority certificate in AuthRoot.
        /// </summary>
        private bool authCertificatExist()
        {
            if (!String.IsNullOrEmpty(AuthCertThumbprint))
            {
                X509Store store = new X509Store(StoreName.AuthRoot, _defaultStoreLocation);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2 authCertificate = findCertificate(StoreName.AuthRoot, _defaultStoreLocation, X509FindType.FindByThumbprint, AuthCertThumbprint);
                store.Close();

                if (authCertificate == null)
                {
                    writeLog("authCertificatExist", false, "Authority certificate doesn't exist");
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Imports the three certificate files and replaces the thumbprint properties with those of
        /// the imported certificates, so later lookups find exactly what was installed. An
        /// exception stops the sequence partway: earlier imports stay in place, later thumbprints
        /// stay unchanged, and the method returns false.
        /// </summary>
        private bool installCertificates()
        {
            try
            {
                //Install the client certificate with permissions for an application pool to access the certificate private key when running under IIS 7.5
                //Must remove uses profile (for application load the certificate from the store (no pass in cert name)
                if (_defaultStoreLocation.Equals(StoreLocation.LocalMachine))
                {
                    X509Certificate2 clientCertificate = ElmUtils4.InstallCertificate(StoreName.My, _defaultStoreLocation, ClientCertificatePathFilename, ClientCertificatePassword,
                        X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                    // The thumbprint is taken from the imported certificate before access is
                    // granted, so lookups use it even if granting access throws.
                    ClientCertThumbprint = clientCertificate.Thumbprint;
                    ElmUtils.AddAccessToCertificate(clientCertificate, "Domain Users");
                }
                else
                {
                    // Normal standalone (.exe)                
                    ClientCertThumbprint = ElmUtils4.InstallCertificate(StoreName.My, _defaultStoreLocation, ClientCertificatePathFilename, ClientCertificatePassword,
                        X509KeyStorageFlags.UserKeySet | X509KeyStorageFlags.PersistKeySet).Thumbprint;        
                }
                // The service and authority certificates are imported without a password or key
                // flags, because only the client certificate is used with its private key.
                ServiceCertThumbprint = ElmUtils4.InstallCertificate(StoreName.TrustedPeople, _defaultStoreLocation, ServiceCertificatePathFilename).Thumbprint;
                AuthCertThumbprint = ElmUtils4.InstallCertificate(StoreName.AuthRoot, _defaultStoreLocation, CertAuthCertificatePathFilename).Thumbprint;
                writeLog("installCertificates", true, "Installed");
                // The flag is set only after all three imports succeed.
                CertificatesInstalled = true;
                return true;
            }
            catch (Exception ex)
            {
                writeLog("installCertificates", false, "Not installed",ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Searches with validOnly set to false, so expired or untrusted certificates are still
        /// returned. With several matches the first is taken. A failed open or search is logged and
        /// returns null, the same as not found.
        /// </summary>
        private X509Certificate2 findCertificate(StoreName name, StoreLocation location, X509FindType findType, string findValue)
        {
            X509Store store = new X509Store(name, location);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection cert = store.Certificates.Find(findType, findValue, false);
                if (cert.Count == 0) { return null; }
                writeLog("findCertificate", true, "Certificate found", String.Format("Thumbprint : {0}", findValue));
                return cert[0];
            }catch(Exception ex){
                writeLog("findCertificate", false, "Certificate found",ex.Message);
                return null;
            }
            finally
            {
                store.Close();
            }
        }

        #endregion

        #region  Helpers

        private bool ValidateSettings()
        {
            // MonitoringID is the only setting checked. Endpoint and certificate problems show up
            // later, in GetElmProxy.
            if (String.IsNullOrEmpty(MonitoringID)) { writeLog("ValidateSettings", false, "Missing MonitoringID"); return false; }
            return true;
        }

        private void writeLog(string whatWeDo, bool state, string result = "", string message = "")
        {
            if (LogEnabled)
            {
                // The logger is created on the first write made while logging is enabled, using
                // LogPathFilename as it is at that moment.
                if (logger == null) { logger = new ProcessLog(LogPathFilename); }
                logger.Write(whatWeDo, state, result, message);
            }
        }

        #endregion

        #region serialization/deserialization

        /// <summary>
        /// Serializes with the object's runtime type into memory, then decodes the bytes as UTF-8.
        /// This gives the text that deserializeXmlString2Object reads back. o must not be null,
        /// because its type is needed to build the serializer.
        /// </summary>
        private string serializeObject2XmlString(object o)
        {
            MemoryStream ms = new MemoryStream();
            XmlSerializer xs = new XmlSerializer(o.GetType());
            UTF8Encoding encoding = new UTF8Encoding();
            xs.Serialize(ms, o);

            byte[] bb = ms.ToArray();
            ms.Close();
            
            return encoding.GetString(bb); ;
        }

        /// <summary>
        /// Reverse of serializeObject2XmlString: encodes the string as UTF-8 and deserializes it as
        /// type t. Null or empty input returns null, which callers cast without error.
        /// </summary>
        private object deserializeXmlString2Object(string s, Type t)
        {
            object o = null;
            //If String is empty no need to get an object
            if (!String.IsNullOrEmpty(s))
            {
                XmlSerializer xs = new XmlSerializer(t);
                UTF8Encoding encoding = new UTF8Encoding();
                MemoryStream ms = new MemoryStream(encoding.GetBytes(s));
                o = xs.Deserialize(ms);
                ms.Close();
            }
            return o;
        }

        #endregion

        #region Notification analysis

        /// <summary>
        /// For fault occurs as we don't use Collection
        /// </summary>
        private string getNotifications(NotificationType notification, string type)
        {
            // Formats one notification as "<type> Notification:
            // <QualityLevel>,<Description>,<DescriptionCode>" followed by a newline. For example,
            // type "Error" starts the line with "Error Notification: ".
            StringBuilder msgError = new StringBuilder();
            msgError.Append(type);
            msgError.Append(" Notification: ");
            msgError.Append(notification.QualityLevel);
            msgError.Append(",");
            msgError.Append(notification.Description);
            msgError.Append(",");
            msgError.AppendLine(notification.DescriptionCode.ToString());
            return msgError.ToString();
        }

        /// <summary>
        /// For response waning and info are collections
        /// </summary>
        private string getNotifications(NotificationsType notifications, string type)
        {
            // The same line format, repeated once for each notification in the collection. An
            // empty collection returns an empty string.
            StringBuilder msgError = new StringBuilder();
            foreach (NotificationType notification in notifications)
            {
                msgError.Append(type);
                msgError.Append(" Notification: ");
                msgError.Append(notification.QualityLevel);
                msgError.Append(",");
                msgError.Append(notification.Description);
                msgError.Append(",");
                msgError.AppendLine(notification.DescriptionCode.ToString());
            }
            return msgError.ToString();
        }

        private string getNotifications(global::Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationCommon.NotificationType[] notifications, string type)
        {
            // Array form used for the SalaryDeclarationCommon fault types. Its output matches the
            // other overloads line for line.
            StringBuilder msgError = new StringBuilder();
            foreach (global::Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationCommon.NotificationType notification in notifications)
            {
                msgError.Append(type);
                msgError.Append(" Notification: ");
                msgError.Append(notification.QualityLevel);
                msgError.Append(",");
                msgError.Append(notification.Description);
                msgError.Append(",");
                msgError.AppendLine(notification.DescriptionCode.ToString());
            }
            return msgError.ToString();
        }
        
        #endregion

        #endregion
    }
}
