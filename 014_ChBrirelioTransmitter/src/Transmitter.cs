/*
 * Builds and calls a client for a salary declaration SOAP service that is secured with WSE 3.0
 * X.509 policies. TransmitterStatus.SdcStatusCheck runs the whole chain for a status poll. It
 * installs the certificate files into the current user's stores, reads their subject names, looks
 * the certificates up again as token providers, and builds a Policy with a schema-validation
 * assertion plus signing assertions before calling the service. TransmitterInvokeWS.invokeWS
 * instead takes a proxy the caller has already configured, splits an XML container file into its
 * four sections and submits a deferred declaration. Both report results and errors through plain
 * string-filled classes rather than by throwing, and both read static settings on Transmitter.
 */
using System;

using System.Web.Services;
using System.Web.Services.Configuration;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

using System.Xml.Serialization;

using Microsoft.Web.Services3.Design;
using Microsoft.Web.Services3.Messaging;
using Microsoft.Web.Services3.Security.Tokens;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3;

using System.Xml;
using System.Security.Policy;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Schema;
using System.IO;
using System.Security.Cryptography;
using Ch.Brirelio.Transmitter.Proxy;

namespace Ch.Brirelio.Transmitter
{
  public class InteroperabilityResults
  {
    public string lcUmlautString;
    public DateTime ldDateTime;
    public bool llFirstOperandIsCorrect;
    public double lnAdditionResult;
    public double lnSubtractionResult;
    public string lcError;
  }

  /// <summary>
  /// Result of invokeWS. Each field starts as an empty string, lcWSError stays empty only on
  /// success, and lcWSXMLFile is filled only then.
  /// </summary>
  public class InvokeWSResults
  {
    public string lcWSContext;
    public string lcWSError;
    public string lcWSXMLFile;
    public string lcWSJobKey;
  }

  /// <summary>
  /// Subject distinguished names returned by CertificatesDefine and used to find the certificates
  /// in the stores; both stay empty strings if loading the certificate files failed.
  /// </summary>
  public class ClientServerCertificate
  {
    public string clientCert;
    public string serverCert;
  }

  /// <summary>
  /// Result of SdcStatusCheck. Strings start empty, so callers test for empty rather than null;
  /// lcResult and lcPlausibility hold XML-serialized forms of the service's response objects, and
  /// lcSdfault holds serialized fault details.
  /// </summary>
  public class StatusResults
  {
    public string lcError;
    public string lcSdfault;
    public string lcResponseID;
    public string lcResult;
    public string lcPlausibility;
    public bool llFinished;
  }

  /// <summary>
  ///Brirelio custom certificates validation assertions
  ///</summary>
  public class CustomSecurityPolicyAssertion : MutualCertificate10Assertion
  {
    /// <summary>
    /// When false, the client sends requests without this assertion's output filter, while replies
    /// are still processed by the input filter.
    /// </summary>
    readonly bool outputSecEnabled;

    public CustomSecurityPolicyAssertion(bool outputSecEnabled)
    {
      this.outputSecEnabled = outputSecEnabled;
    }

    /// <summary>
    /// Returning null from a filter factory means WSE adds no filter for that direction, so
    /// outgoing messages then get no signing from this assertion.
    /// </summary>
    public override SoapFilter CreateClientOutputFilter(FilterCreationContext context)
    {
      if (outputSecEnabled)
      {
        return base.CreateClientOutputFilter(context);
      }

      return null;
    }

    /// <summary>
    /// Reply processing is never switched off: it always uses the base mutual-certificate input
    /// filter, whatever outputSecEnabled is.
    /// </summary>
    public override SoapFilter CreateClientInputFilter(FilterCreationContext context)
    {
      return base.CreateClientInputFilter(context);
    }
  }
  
    /// <summary>
    /// Brirelio variables validation assertions
    /// </summary>
      public class ValidationAssertion : PolicyAssertion
      {
          /// <summary>
          /// Built once in the constructor and handed to every ValidationFilter this assertion
          /// creates, so all filters share one schema set.
          /// </summary>
          XmlSchemaSet schemas = null;

          public ValidationAssertion(string schemaLocation)
          {
              LoadSchemas(schemaLocation);
          }

          /// <summary>
          /// Reads every .xsd file directly inside schemaLocation (subfolders are not searched)
          /// into a fresh set. An empty folder yields an empty set; a missing folder makes
          /// Directory.GetFiles throw, so the constructor fails.
          /// </summary>
          private void LoadSchemas(string schemaLocation)
          {
              schemas = new XmlSchemaSet();

              foreach (string file in Directory.GetFiles(schemaLocation, "*.xsd"))
              {
                  // The finally block releases the file handle even when XmlSchema.Read throws on
                  // a malformed schema. Because the validation handler is null, schema errors
                  // surface as exceptions.
                  FileStream fs = new FileStream(file, FileMode.Open,FileAccess.Read);
                  try
                  {
                      schemas.Add(XmlSchema.Read(fs, null));
                  }
                  finally { if (fs != null) fs.Dispose(); }
              }
          }

          /// <summary>
          /// Only the client side gets filters; both service-side factories return null, so this
          /// assertion adds nothing when used by a service.
          /// </summary>
          public override SoapFilter CreateServiceInputFilter(FilterCreationContext context)
          { return null; }
          /// <summary>
          /// Incoming replies and outgoing requests on the client are given the same shared schema
          /// set.
          /// </summary>
          public override SoapFilter CreateClientInputFilter(FilterCreationContext context)
          { return new ValidationFilter(schemas); }
          public override SoapFilter CreateClientOutputFilter(FilterCreationContext context)
          { return new ValidationFilter(schemas); }
          public override SoapFilter CreateServiceOutputFilter(FilterCreationContext context)
          { return null; }
      }
    
    /// <summary>
    /// Brirelio status function
    /// </summary>
    class TransmitterStatus
    {
      /// <summary>
      /// Polls the status of a deferred declaration identified by lcJobKey. All three certificate
      /// files must exist and the password must be non-empty; otherwise only lcError is set.
      /// lcContext is a path to an XML file holding a RequestContext, since it is read with a
      /// StreamReader. An empty path returns a result with every field empty and llFinished false.
      /// lcUrl falls back to lcEndpoint when empty.
      /// </summary>
      public static StatusResults SdcStatusCheck(string lcContext, string lcJobKey, string lcUrl,
        string lcEndpoint, string lcCert1, string lcCert1Password, string lcCert2, string lcCert3)
      {
        // Every text field is preset to an empty string so the += appends in the catch blocks
        // below start from a known value.
        StatusResults lcResults = new StatusResults();
        lcResults.lcError = "";
        lcResults.lcSdfault = "";
        lcResults.lcResponseID = "";
        lcResults.lcResult = "";
        lcResults.lcPlausibility = "";
        lcResults.llFinished = false;
        // Set only after a successful file check; everything that follows is gated on it.
        bool llDoSomething = false;
        
        RequestContextType lcRequestContext;

        SalaryDeclarationServiceWse serviceProxy;
        Policy xmlViewerservicePolicy;        
        ClientServerCertificate lcElements;
        X509TokenProvider clientTokenProvider, serverTokenProvider;
        SecurityAssertion clientAssertion;
        X509SecurityTokenManager x509tm;
        CustomSecurityPolicyAssertion assertion;
        EndpointProtectionRequirements requirements;
        PlausibilityStateType lcPlausibility;
        bool llFinished;
        ResponseContextType lcResult;

        // Certificates Install
        if (System.IO.File.Exists(lcCert1) && (lcCert1Password != string.Empty) && System.IO.File.Exists(lcCert2) && System.IO.File.Exists(lcCert3))
        {
          // The returned message is not checked here, so the method goes on to token lookup even
          // if installation failed and was only traced.
          TransmitterCertificatesInstall.SdcCertificatesInstall(lcCert1, lcCert1Password, lcCert2, lcCert3);
          llDoSomething = true;
        }
        else
        {
          // This message is what the caller sees; the trace lines carry the file paths for
          // diagnosis.
          lcResults.lcError = "Impossible d'installer les certificats";
          Trace.WriteTrace1("Error", "Brirelio Certificates Installation", "One or more files is not defined");
          // The password is never written to the trace: it appears as *** when present and as an
          // empty string otherwise.
          Trace.WriteTrace2("Error", "Brirelio Certificates Installation", "One or more files is not defined : " +
            "(lcCert1 : " + lcCert1 + "),(lcCert1Password : " + (string.IsNullOrEmpty(lcCert1Password) ? "" : "***") + "),(lcCert2 : " + lcCert2 + "),(lcCert3 : " + lcCert3 + ")");
        }

        if (llDoSomething)
        {
            // Nothing is deserialized and no call is made for an empty context path.
            if (lcContext != string.Empty)
            {
                // Deserialize context
                lcRequestContext = (RequestContextType)TransmitterObjectDeserialize.ObjectXMLDeserialize(lcContext, typeof(RequestContextType));

                // Create webservice object
                serviceProxy = new SalaryDeclarationServiceWse();
                if (serviceProxy.Equals(null)) Trace.WriteTrace1("Error", "Brirelio ServiceProxy Initialization", "Object serviceProxy is null");
                // Service timeout
                serviceProxy.Timeout = 5000;

                // Use the default endpoint if no url is passed
                if (lcUrl == string.Empty)
                {
                    // Example: with lcUrl "" and lcEndpoint set to the configured service address,
                    // the proxy uses lcEndpoint and a warning is traced.
                    lcUrl = lcEndpoint;
                    Trace.WriteTrace1("Warning", "Brirelio Url not passed", "Default one is used : " + lcEndpoint);
                }
                serviceProxy.Url = lcUrl;

                // Prepare message protection requirements
                xmlViewerservicePolicy = new Policy();
                // Schemas load from Transmitter.lcSchemaFolder at this point. This line is outside
                // the try below, so a missing folder or a bad schema throws to the caller.
                xmlViewerservicePolicy.Assertions.Add(new ValidationAssertion(Transmitter.lcSchemaFolder));
                
                // Set webSevice IE proxy if set in IE
                serviceProxy = TransmitterDefaultProxySet.DefaultProxySet(serviceProxy);
                if (serviceProxy.Equals(null)) Trace.WriteTrace1("Error", "Brirelio ServiceProxy IE Proxy settings", "Object serviceProxy is null");

                // Client and server certs names for tokenisation
                lcElements = TransmitterCertificatesDefine.CertificatesDefine(lcCert1, lcCert1Password, lcCert2);

                // Create the providers which are mapped to client and service certs to be used for signing and encrypting
                clientTokenProvider = new X509TokenProvider(StoreLocation.CurrentUser, StoreName.My, lcElements.clientCert, X509FindType.FindBySubjectDistinguishedName);
                // The server certificate is looked up in TrustedPeople and the client certificate
                // in My, both under CurrentUser and by subject distinguished name. These are
                // stores that SdcCertificatesInstall fills; if CertificatesDefine failed, the
                // names are empty strings.
                serverTokenProvider = new X509TokenProvider(StoreLocation.CurrentUser, StoreName.TrustedPeople, lcElements.serverCert, X509FindType.FindBySubjectDistinguishedName);

                // Create security assertion with the X509 client and server tokens
                clientAssertion = new SecurityAssertion(clientTokenProvider.GetToken(), serverTokenProvider.GetToken(), true);

                // Add the assertion to the policy
                xmlViewerservicePolicy.Assertions.Add(clientAssertion);

                // Token manager for X509 tokens
                x509tm = (X509SecurityTokenManager)SecurityTokenManager.GetSecurityTokenManagerByTokenType("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3");
                // Specify the keyAlgorithm for the SecurityTokenManager to use.
                x509tm.DefaultKeyAlgorithm = "RSA15";
                // All messages are encrypted with a session key.
                x509tm.DefaultSessionKeyAlgorithm = "AES256";
                
                // Passing true keeps the output filter, so requests are signed. It shares the same
                // two token providers with the SecurityAssertion added above.
                assertion = new CustomSecurityPolicyAssertion(true);
                assertion.ClientX509TokenProvider = clientTokenProvider;
                assertion.ServiceX509TokenProvider = serverTokenProvider;

                // message protection
                requirements = assertion.Protection;
                // A request is digitally signed
                requirements.Request.SignatureOptions = SignatureOptions.IncludeAddressing | SignatureOptions.IncludeTimestamp | SignatureOptions.IncludeSoapBody;
                // The body of the request doesn't need to be encrypted.
                requirements.Request.EncryptBody = false;

                // A response is digitally signed
                requirements.Response.SignatureOptions = SignatureOptions.IncludeAddressing | SignatureOptions.IncludeTimestamp | SignatureOptions.IncludeSoapBody;
                // The body of the response doesn't need to be encrypted.
                requirements.Response.EncryptBody = false;

                // A fault is not digitally signed
                requirements.Fault.SignatureOptions = SignatureOptions.IncludeNone;
                // The body of the fault doesn't need to be encrypted.
                requirements.Fault.EncryptBody = false;

                // Extra ws-security stuff

                // No security context needed for this service
                assertion.EstablishSecurityContext = false;
                // With no security context established, each message is protected on its own with
                // the X.509 tokens, and nothing needs renewing.
                assertion.RenewExpiredSecurityContext = false;

                // EncryptBody is false for requests, responses and faults, so in practice the
                // protection is signing only; the sign-before-encrypt order only matters if
                // encryption is turned on.
                assertion.RequireSignatureConfirmation = false;
                assertion.MessageProtectionOrder = MessageProtectionOrder.SignBeforeEncrypt;
                assertion.RequireDerivedKeys = false;
                // Message lifetime for timestamps, in seconds: 300 means five minutes.
                assertion.TtlInSeconds = 300;

                // Add the assertion to the policy.
                xmlViewerservicePolicy.Assertions.Add(assertion);
                
                // Set the policy. 
                serviceProxy.SetPolicy(xmlViewerservicePolicy);
                
                // Only the call and the reading of its results are guarded. A SoapException is
                // scanned for typed fault details, a ResponseProcessingException comes from
                // processing the reply, and any other exception is appended with a ", " separator.
                try
                {
                  // Webservices method invocation
                  lcResult = serviceProxy.GetStatusFromDeferredDeclaration(lcRequestContext, lcJobKey, out lcPlausibility, out llFinished);

                  // Retrieving result
                  lcResults.lcResponseID = lcResult.ResponseID.ToString().Trim();
                  // The whole response and the plausibility state are returned as XML strings so
                  // the caller needs no proxy types.
                  lcResults.lcResult = TransmitterObjectSerialize.ObjectXMLSerialize(lcResult);
                  lcResults.lcPlausibility = TransmitterObjectSerialize.ObjectXMLSerialize(lcPlausibility);
                  lcResults.llFinished = llFinished;
                }
                catch (SoapException exp)
                {
                  // Catch the special SalaryDeclarationFault error
                  if ((exp.Detail != null) && (exp.Detail.ChildNodes != null))
                  {
                    // Every child of the fault detail is checked. Each matching fault appends its
                    // text with no separator, for example "C1 : d1" followed by "C2 : d2" gives
                    // "C1 : d1C2 : d2".
                    XmlNodeList errorNodes = exp.Detail.ChildNodes;
                    for (int i = 0; i < errorNodes.Count; i++)
                    {
                      XmlNode lcError = errorNodes[i];

                      // Only SalaryDeclaration faults are handled
                      if ((lcError.LocalName.Equals("SalaryDeclarationFault")) &&
                        (lcError.NamespaceURI.Equals("http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationServiceTypes")))
                      {
                        // The detail node is fed to XmlSerializer through an XmlNodeReader, so the
                        // typed fault is read straight from the DOM without re-serializing it to
                        // text.
                        XmlSerializer mySerializer = new XmlSerializer(typeof(SalaryDeclarationFaultType));

                        SalaryDeclarationFaultType derror = (SalaryDeclarationFaultType)mySerializer.Deserialize(new XmlNodeReader(lcError));
                        // Only the description of the first entry in Error is used, even when the
                        // fault lists several.
                        lcResults.lcError += derror.FaultState.Code.ToString() + " : " + derror.FaultState.Error[0].Description.ToString();
                        Trace.WriteTrace1("Error", "Brirelio validation fault", lcResults.lcError.Trim());

                        // The full fault, including every error entry, is kept as XML in lcSdfault
                        // for callers that need more than the summary line.
                        lcResults.lcSdfault += TransmitterObjectSerialize.ObjectXMLSerialize(derror);
                      }
                    }
                  }
                }
                catch (ResponseProcessingException exp)
                {
                  // If the inner exception has its own cause, that cause's full ToString (type,
                  // message and stack) is added after the inner message; otherwise only the inner
                  // message is appended.
                  if (exp.InnerException.InnerException != null)
                  {
                    lcResults.lcError = lcResults.lcError + exp.InnerException.Message.ToString() + " " + exp.InnerException.InnerException.ToString();
                    Trace.WriteTrace1("Error", "Brirelio Status Response processing error", exp.InnerException.Message.ToString() + " " + exp.InnerException.InnerException.ToString());
                  }
                  else
                  {
                    lcResults.lcError += exp.InnerException.Message.ToString();
                    Trace.WriteTrace1("Error", "Brirelio Status Response processing error", exp.InnerException.Message.ToString());
                  }
                }
                catch (Exception exx)
                {
                  // The ", " prefix is added even when lcError is empty, so a lone error reads ",
                  // message".
                  lcResults.lcError = lcResults.lcError + ", " + exx.Message.ToString().Trim();
                  Trace.WriteTrace1("Error", "Brirelio Validity Plausibility check", exx.Message.ToString().Trim());
                }
            } 
        }

        // Errors are reported only through the fields of the result; the caller checks lcError and
        // lcSdfault.
        return lcResults;
      }
    }

    /// <summary>
    /// Brirelio SoapFilter class
    /// Used to save xml eiv file.
    /// </summary>
    class EivFilter : SoapFilter
    {
      /// <summary>
      /// Target path; it is overwritten by each message the filter processes.
      /// </summary>
      readonly string filename;
      public EivFilter(string filename)
      {
        this.filename = filename;
      }

      /// <summary>
      /// Writes the current envelope to the file each time the filter runs and returns Continue, so
      /// the message passes on unchanged to the next filter.
      /// </summary>
      public override SoapFilterResult ProcessMessage(SoapEnvelope envelope)
      {
        envelope.Save(filename);
        return SoapFilterResult.Continue;
      }
    }
    
    /// <summary>
    /// Brirelio invokeWS function
    /// just to simplify the C# code
    /// </summary>
    
    class TransmitterInvokeWS 
    {
      /// <summary>
      /// Submits a deferred salary declaration with a proxy whose URL and policy the caller has
      /// already set. The file at lcXMLFile is loaded, and four sections are taken by local name
      /// and namespace. Each stage runs only if no earlier stage set lcWSError. lcMonitoringID
      /// replaces the file's monitoring ID. On success lcWSJobKey holds the key that SdcStatusCheck
      /// takes as lcJobKey.
      /// </summary>
      public static InvokeWSResults invokeWS(SalaryDeclarationServiceWse proxy, string lcXMLFile, string lcMonitoringID, string lcEIVFile)
      {
        InvokeWSResults lcResults = new InvokeWSResults();
        lcResults.lcWSError = "";        
        lcResults.lcWSXMLFile = "";
        lcResults.lcWSContext = "";
        lcResults.lcWSJobKey = "";

        XmlDocument myxmlDocument = new XmlDocument();
        // With no resolver, external resources referenced by the document are not fetched during
        // Load.
        myxmlDocument.XmlResolver = null;
        
        // Load xml doc to be included in policy
        myxmlDocument.Load(lcXMLFile);

        // An empty document is only traced; the section lookups below then fail and record the
        // error.
        if (!myxmlDocument.HasChildNodes) Trace.WriteTrace1("Error", "Brirelio invokeWS", "XML doc doesn't has child nodes");

        // Deserialize & get requestContext, Job, substitution & salaryDeclaration sections
        StringReader sr = null;
        XmlSerializer serializer = null;
        // Defaults matter: when an inner deserialize fails it is only traced, lcWSError stays
        // empty, and the call goes ahead with these empty instances.
        RequestContextType requestContext = new RequestContextType();
        JobType job = new JobType();
        SubstitutionType substitution = new SubstitutionType();
        SalaryDeclarationType sd = new SalaryDeclarationType();
        
        try
        {
          // RequestContext
          XmlNodeList rc = myxmlDocument.GetElementsByTagName("RequestContext", "http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer");
          // If the element is absent, reading OuterXml from the missing first item throws, and the
          // outer catch records that message in lcWSError, which stops all later stages.
          sr = new StringReader(rc[0].OuterXml);
          serializer = new XmlSerializer(typeof(RequestContextType));
          try { requestContext = (RequestContextType)serializer.Deserialize(sr); }
          catch (Exception ex) {
            Trace.WriteTrace1("Error", "Brirelio invokeWS context", "Error while trying to deserialize the RequestContext nodes");
            Trace.WriteTrace2("Error", "Brirelio invokeWS context", "Error details : " + ex.Message.ToString().Trim());
          }

          // Set after deserialization so the caller's value wins; it is set even when the context
          // fell back to an empty instance.
          requestContext.MonitoringID = lcMonitoringID;
          sr.Close();
        }
        catch (Exception exp)
        {
          lcResults.lcWSError = exp.Message.ToString();
          Trace.WriteTrace1("Failure", "Brirelio invokeWS context", exp.Message.ToString().Trim());
        }
        
        if (lcResults.lcWSError == string.Empty)
        {
          try
          {
            // Job
            XmlNodeList j = myxmlDocument.GetElementsByTagName("Job", "http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer");
            sr = new StringReader(j[0].OuterXml);
            serializer = new XmlSerializer(typeof(JobType));
            try { job = (JobType)serializer.Deserialize(sr); }
            catch (Exception ex){
              Trace.WriteTrace1("Error", "Brirelio invokeWS job", "Error while trying to deserialize the Job nodes");
              Trace.WriteTrace2("Error", "Brirelio invokeWS job", "Error details : " + ex.Message.ToString().Trim());
            }
            sr.Close();
          }
          catch (Exception exp)
          {
            lcResults.lcWSError = exp.Message.ToString();
            Trace.WriteTrace1("Failure", "Brirelio invokeWS context", exp.Message.ToString().Trim());
          }
        }
        
        if (lcResults.lcWSError == string.Empty)
        {
          try
          {
            // Substitution
            XmlNodeList s = myxmlDocument.GetElementsByTagName("Substitution", "http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer");
            // Substitution is optional. Null is passed to the service unless exactly one element
            // is found, so zero or two or more elements both give null.
            substitution = null;
            if (s.Count == 1)
            {
              sr = new StringReader(s[0].OuterXml);
              serializer = new XmlSerializer(typeof(SubstitutionType));
              try { substitution = (SubstitutionType)serializer.Deserialize(sr); }
              catch (Exception ex) {
                Trace.WriteTrace1("Error", "Brirelio invokeWS sub", "Error while trying to deserialize the Substitution nodes");
                Trace.WriteTrace2("Error", "Brirelio invokeWS sub", "Error details : " + ex.Message.ToString().Trim());
              }
              sr.Close();
            }
          }
          catch (Exception exp)
          {
            lcResults.lcWSError = exp.Message.ToString();
            Trace.WriteTrace1("Failure", "Brirelio invokeWS sub", exp.Message.ToString().Trim());
          }
        }

        if (lcResults.lcWSError == string.Empty)
        {
          try
          {
            // SalaryDeclaration
            XmlNodeList sd1 = myxmlDocument.GetElementsByTagName("SalaryDeclaration", "http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer");
            sr = new StringReader(sd1[0].OuterXml);
            serializer = new XmlSerializer(typeof(SalaryDeclarationType));
            try { sd = (SalaryDeclarationType)serializer.Deserialize(sr); }
            catch (Exception ex) {
              Trace.WriteTrace1("Error", "Brirelio invokeWS sd", "Error while trying to deserialize the SalaryDeclaration nodes");
              Trace.WriteTrace2("Error", "Brirelio invokeWS sd", "Error details : " + ex.Message.ToString().Trim());
            }
            sr.Close();
          }
          catch (Exception exp)
          {
            lcResults.lcWSError = exp.Message.ToString();
            Trace.WriteTrace1("Failure", "Brirelio invokeWS sd", exp.Message.ToString().Trim());
          }
        }

        // Webservices method invocation declareSalaryDeferred
        if (lcResults.lcWSError == string.Empty)
        {
          // Filled by the service call; it is only read when the call returns normally.
          string JobKey;
          try
          {
            // Only SoapException and ResponseProcessingException are caught below, so any other
            // exception from this call propagates to the caller.
            proxy.DeclareSalaryDeferred(requestContext, job, substitution, sd, out JobKey);
            
            lcResults.lcWSContext = TransmitterObjectSerialize.ObjectXMLSerialize(requestContext);
            // The context is serialized after the call, so the returned XML includes the
            // MonitoringID set above.
            lcResults.lcWSJobKey = JobKey.Trim();
          }
          catch (SoapException exp)
          {
            // Catch the special SalaryDeclarationFault error
            if ((exp.Detail != null) && (exp.Detail.ChildNodes != null))
            {
              XmlNodeList errorNodes = exp.Detail.ChildNodes;
              for (int i = 0; i < errorNodes.Count; i++)
              {
                XmlNode lcError = errorNodes[i];

                // Only SalaryDeclaration faults are handled
                if ((lcError.LocalName.Equals("SalaryDeclarationFault")) &&
                  (lcError.NamespaceURI.Equals("http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationServiceTypes")))
                {
                  XmlSerializer mySerializer = new XmlSerializer(typeof(SalaryDeclarationFaultType));

                  SalaryDeclarationFaultType derror = (SalaryDeclarationFaultType)mySerializer.Deserialize(new XmlNodeReader(lcError));
                  // Faults are appended without separators, and only the first error's description
                  // of each fault is kept.
                  lcResults.lcWSError = lcResults.lcWSError + derror.FaultState.Code + " : " + derror.FaultState.Error[0].Description;
                  Trace.WriteTrace1("Error", "Brirelio invokeWS sd Fault", lcResults.lcWSError.Trim());
                }
              }
            }
          }
          catch (ResponseProcessingException exp)
          {
            if (exp.InnerException.InnerException != null)
            {
              lcResults.lcWSError = lcResults.lcWSError + exp.InnerException.Message.ToString() + " " + exp.InnerException.InnerException.ToString();
              Trace.WriteTrace1("Error", "Brirelio Response processing error", exp.InnerException.Message.ToString() + " " + exp.InnerException.InnerException.ToString());
            }
            else
            {
                lcResults.lcWSError += exp.InnerException.Message.ToString();
                Trace.WriteTrace1("Error", "Brirelio Response processing error", exp.InnerException.Message.ToString());
            }
          }

          // A failed call leaves lcWSError non-empty, so lcWSXMLFile being non-empty is the
          // success signal.
          if (lcResults.lcWSError == string.Empty)
          {
            // Success
            lcResults.lcWSXMLFile = lcXMLFile;
          }
        }
        return lcResults;
      }
    }
    
    /// <summary>
    /// Brirelio TransmitterCertificatesInstall class
    /// This class installs the Brirelio certificates
    /// into the current user stores.
    /// </summary>
    class TransmitterCertificatesInstall 
    {
      /// <summary>
      /// Installs the client certificate with its private key (lcCert1, a password-protected file)
      /// into My, and lcCert3 into Root. Where lcCert2 goes depends on Transmitter.lnWorkingMode.
      /// Returns "done", or the exception message after tracing it.
      /// </summary>
      public static string SdcCertificatesInstall(string lcCert1, string lcCert1Password, string lcCert2, string lcCert3)
      {
        string lcMessage = "";

        try
        {
          // PersistKeySet keeps the imported private key after this object is gone, which later
          // signing through the My store depends on.
          X509Certificate2 p12cert = new X509Certificate2(lcCert1, lcCert1Password, X509KeyStorageFlags.PersistKeySet);
          X509Certificate2 cer2cert = new X509Certificate2(lcCert2);
          X509Certificate2 cer3cert = new X509Certificate2(lcCert3);

          // personal
          X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
          store.Open(OpenFlags.ReadWrite);
          // CA
          X509Store CAStore = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
          CAStore.Open(OpenFlags.ReadWrite);
          // trusted
          X509Store TPStore = new X509Store(StoreName.TrustedPeople, StoreLocation.CurrentUser);
          TPStore.Open(OpenFlags.ReadWrite);

          store.Add(p12cert);
          CAStore.Add(cer3cert);
          CAStore.Add(cer3cert);

          // Mode 2 puts lcCert2 only in TrustedPeople, mode 1 puts it in both TrustedPeople and
          // My, and any other value leaves it out. SdcStatusCheck looks the server certificate up
          // in TrustedPeople.
          if (Transmitter.lnWorkingMode == 2) TPStore.Add(cer2cert);
          if (Transmitter.lnWorkingMode == 1)
          {
            TPStore.Open(OpenFlags.ReadWrite);
            TPStore.Add(cer2cert);
            store.Add(cer2cert);
            TPStore.Close();
          }
          
          store.Close();
          CAStore.Close();
          CAStore.Close();
          TPStore.Close();
          lcMessage = "done";
        }
        catch(Exception exp)
        {
          lcMessage = exp.Message.ToString();
          Trace.WriteTrace1("Failure", "Brirelio Certicates Installation", exp.Message.ToString().Trim());
        }
        return lcMessage;
      }
    }
    
    /// <summary>
    /// Brirelio TransmitterCertificatesDefine class
    /// This class returns certificates elements like
    /// client certificate or server certificate subject names.
    /// </summary>
    class TransmitterCertificatesDefine 
    {
      /// <summary>
      /// Reloads the same files to read their subject distinguished names, which the token
      /// providers then use as lookup keys. On any failure it traces and returns the empty names.
      /// </summary>
      public static ClientServerCertificate CertificatesDefine(string lcCert1, string lcCert1Password, string lcCert2)
      {
        ClientServerCertificate lcResults = new ClientServerCertificate();
        lcResults.clientCert = "";
        lcResults.serverCert = "";

        try
        {
          // Client certificate 
          X509SecurityToken x509ClientToken;
          // Server certificate
          X509SecurityToken x509ServerToken;

          // The same password and flags as during installation, so the file loads the same way
          // here.
          X509Certificate2 x509ClientCert = new X509Certificate2(lcCert1, lcCert1Password, X509KeyStorageFlags.PersistKeySet);
          X509Certificate2 x509ServerCert = new X509Certificate2(lcCert2);

          x509ClientToken = new X509SecurityToken(x509ClientCert);
          x509ServerToken = new X509SecurityToken(x509ServerCert);

          // SubjectName.Name is the full distinguished name string, matching the
          // X509FindType.FindBySubjectDistinguishedName lookups in SdcStatusCheck.
          lcResults.clientCert = x509ClientToken.Certificate.SubjectName.Name;
          lcResults.serverCert = x509ServerToken.Certificate.SubjectName.Name;

        }
        catch (Exception exp)
        {
          Trace.WriteTrace1("Failure", "Brirelio SdcCertificatesDefine", "Error while installing certificates automatically : " + exp.Message.ToString().Trim());
        }
        return lcResults;
      }
    }
    
    /// <summary>
    /// Brirelio TransmitterObjectDeserialize class
    /// This class deserializes an object of the given
    /// type from an XML file.
    /// </summary>
    class TransmitterObjectDeserialize 
    {
      /// <summary>
      /// Opens lcFile as a text file and deserializes its root element as the given type; the
      /// caller casts the result. There is no catch here, so a missing file or XML that does not
      /// match the type throws to the caller.
      /// </summary>
      public static object ObjectXMLDeserialize(string lcFile, Type type)
      {
        XmlSerializer serializer = new XmlSerializer(type);
        StreamReader sr = new StreamReader(lcFile);
        object lcObject = serializer.Deserialize(sr);
        sr.Close();
        sr.Dispose();

        return lcObject;
      }
    }
  }
