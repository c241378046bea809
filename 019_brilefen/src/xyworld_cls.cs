/*
 * Wraps three SOAP web services behind one class, Yellowbill: one for uploading invoices and two
 * for downloading invoices, PDFs, protocols and registrations. Each public method of Yellowbill
 * builds a fresh, configured client and forwards a single call to it. The client classes further
 * down derive from the WSE WebServicesClientProtocol and map each service operation onto Invoke,
 * BeginInvoke and EndInvoke. The plain classes after each client are the XML-serialized request
 * and response shapes. Before any call, set Username, Password and the Destination and Via address
 * pair of the service being used, because every initializer builds Uri objects from them.
 * Exceptions never leave the public methods: their text is appended to cErrors, which ErrorGet
 * returns, and the method returns null.
 */
using System;
using System.IO;
using System.Net;
using System.Web.Services;
using System.Xml.Serialization;
using Microsoft.Web.Services2.Security;
using Microsoft.Web.Services2.Security.Tokens;
using Microsoft.Web.Services2;
using Microsoft.Web.Services2.Addressing;
using Microsoft.Web.Services2.Referral;
using Microsoft.Web.Services2.Policy;
using System.IO.Compression;



namespace brilefen
{
    /// <summary>
    /// Holds credentials, endpoint addresses and accumulated error text. One instance can serve all
    /// three services. The two error fields are plain instance fields that every failing call
    /// writes to, so concurrent calls on one instance share them.
    /// </summary>
    public class Yellowbill
    {
        /// <summary>
        /// Holds the text of the most recently caught exception. Each public wrapper sets it just
        /// before calling ErrorAdd.
        /// </summary>
        public string cErrorLast;
        /// <summary>
        /// Running concatenation of every recorded exception text. It is null until the first
        /// failure, and nothing in the class resets it.
        /// </summary>
        public string cErrors;
        /// <summary>
        /// Appends the given text to cErrors with no separator, so failures with texts "A" and then
        /// "B" leave "AB". Concatenating null with a string yields the string, so the first call
        /// works on the null starting value.
        /// </summary>
        public void ErrorAdd(string cErrorLast)
        {
            cErrors = cErrors + cErrorLast;
            cErrorLast = "";
        }

        /// <summary>
        /// Returns all error text recorded since the object was created, or null if no call has
        /// failed. Callers read it after a wrapper has returned null.
        /// </summary>
        public string ErrorGet()
        {
            return cErrors;
        }
        /// <summary>
        /// Gives the upload client a WebProxy constructed without an address and with
        /// UseDefaultCredentials set to true, so proxy authentication uses the account the process
        /// runs under. Only UploadFilesReport calls it, and only after initialization; the two
        /// download variants are called from inside their initializers instead.
        /// </summary>
        public void DefaultProxyUploadInvoice(brilefen.UploadInvoice.UploadInvoice MyProxy)
        {
            WebProxy MyWebProxy = new WebProxy();
            MyWebProxy.UseDefaultCredentials = true;
            MyProxy.Proxy = MyWebProxy;
        }
        /// <summary>
        /// Applies the same proxy setup to the biller download client.
        /// WSEInitializeBillerDownloadServices calls it right after setting Url.
        /// </summary>
        public void DefaultProxyBillerDownloadServices(brilefen.BillerDownloadServices.BillerDownloadServices MyProxy)
        {
            WebProxy MyWebProxy = new WebProxy();
            MyWebProxy.UseDefaultCredentials = true;
            MyProxy.Proxy = MyWebProxy;
        }
        /// <summary>
        /// Applies the same proxy setup to the invoice download client.
        /// WSEInitializeDownloadInvoice calls it right after setting Url.
        /// </summary>
        public void DefaultProxyDownloadInvoice(brilefen.DownloadInvoice.DownloadInvoice MyProxy)
        {
            WebProxy MyWebProxy = new WebProxy();
            MyWebProxy.UseDefaultCredentials = true;
            MyProxy.Proxy = MyWebProxy;
        }
        /// <summary>
        /// Both values go into a WS-Security UsernameToken on every request built by the three
        /// initializers. PasswordOption.SendPlainText puts the password itself into the header
        /// rather than a digest of it.
        /// </summary>
        public string Username = "";
        public string Password = "";
        /// <summary>
        /// Each service needs two addresses. Via is the HTTP address the request is actually sent
        /// to, and it also replaces the client's built-in Url. Destination becomes the
        /// WS-Addressing target written into the message. Both must be absolute URIs: with the
        /// empty defaults, new Uri throws and every call to that service returns null.
        /// </summary>
        public string UploadServiceDestination = "";
        public string UploadServiceVia = "";
        /// <summary>
        /// Address pair for the invoice download service, read only by
        /// WSEInitializeDownloadInvoice.
        /// </summary>
        public string DownloadServiceDestination = "";
        public string DownloadServiceVia = "";
        /// <summary>
        /// Address pair for the biller download service, read only by
        /// WSEInitializeBillerDownloadServices.
        /// </summary>
        public string BillerDownloadServiceDestination = "";
        public string BillerDownloadServiceVia = "";
        /// <summary>
        /// Does no setup of its own; all configuration happens by assigning the public fields after
        /// construction.
        /// </summary>
        public Yellowbill()
        {
        }

        /// <summary>
        /// Fetches invoice files for one biller and delivery date, passing ArchiveData through
        /// unchanged. A new client is built on every call, so edits to the credential or address
        /// fields take effect on the next call. Any exception, including one thrown while building
        /// the client, is recorded and turned into a null return.
        /// </summary>
        public brilefen.BillerDownloadServices.DownloadFile[] GetInvoice(string BillerID, System.DateTime DeliveryDate, bool ArchiveData)
        {
            try
            {
                return WSEInitializeBillerDownloadServices().GetInvoice(BillerID, DeliveryDate, ArchiveData);
            }
            catch (Exception e)
            {
                this.cErrorLast = e.ToString();
                ErrorAdd(cErrorLast);
                return null;
            }
        }

        /// <summary>
        /// Lists invoice deliveries for the biller as Report entries, each holding a date, a file
        /// type and a count. Errors are handled the same way as in GetInvoice.
        /// </summary>
        public brilefen.BillerDownloadServices.Report[] GetInvoiceList(string BillerID, bool ArchiveData)
        {
            try
            {
                return WSEInitializeBillerDownloadServices().GetInvoiceList(BillerID, ArchiveData);
            }
            catch (Exception e)
            {
                this.cErrorLast = e.ToString();
                ErrorAdd(cErrorLast);
                return null;
            }
        }

        /// <summary>
        /// Downloads the processing protocol files created on CreateDate. The dates to request can
        /// be taken from the entries returned by GetProcessProtocolList.
        /// </summary>
        public brilefen.BillerDownloadServices.DownloadFile[] GetProcessProtocol(string BillerID, DateTime CreateDate, bool ArchiveData)
        {
            try
            {
                return WSEInitializeBillerDownloadServices().GetProcessProtocol(BillerID, CreateDate, ArchiveData);
            }
            catch (Exception e)
            {
                this.cErrorLast = e.ToString();
                ErrorAdd(cErrorLast);
                return null;
            }
        }

        /// <summary>
        /// Lists protocol entries by CreateDate and FileType. On failure it records e.ToString(),
        /// which includes the exception type and stack trace, not only the message.
        /// </summary>
        public brilefen.BillerDownloadServices.ProtocolReport[] GetProcessProtocolList(string BillerID, bool ArchiveData)
        {
            try
            {
                return WSEInitializeBillerDownloadServices().GetProcessProtocolList(BillerID, ArchiveData);
            }
            catch (Exception e)
            {
                this.cErrorLast =e.ToString();
                ErrorAdd(cErrorLast);
                return null;
            }
        }

        /// <summary>
        /// Downloads registration files for CreateDate, following the same pattern as
        /// GetProcessProtocol.
        /// </summary>
        public brilefen.BillerDownloadServices.DownloadFile[] GetRegistration(string BillerID, DateTime CreateDate, bool ArchiveData)
        {
            try
            {
                return WSEInitializeBillerDownloadServices().GetRegistration(BillerID, CreateDate, ArchiveData);
            }
            catch (Exception e)
            {
                this.cErrorLast = e.ToString();
                ErrorAdd(cErrorLast);
                return null;
            }
        }

        /// <summary>
        /// Lists registration entries, which can supply the CreateDate values for GetRegistration.
        /// Returns null on any failure.
        /// </summary>
        public brilefen.BillerDownloadServices.ProtocolReport[] GetRegistrationList(string BillerID, bool ArchiveData)
        {
            try
            {
                return WSEInitializeBillerDownloadServices().GetRegistrationList(BillerID, ArchiveData);
            }
            catch (Exception e)
            {
                this.cErrorLast = e.ToString();
                ErrorAdd(cErrorLast);
                return null;
            }
        }

        /// <summary>
        /// Builds a biller download client ready for one call. TLS 1.2 is assigned on
        /// ServicePointManager first so the HTTPS connection made later uses it. This assignment
        /// replaces the allowed protocol set for the whole process, not just for this client.
        /// </summary>
        private brilefen.BillerDownloadServices.BillerDownloadServices WSEInitializeBillerDownloadServices()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // A new token is created for each client. The client's Url is pointed at the Via
            // address, overriding the address set in its constructor.
            UsernameToken token = new UsernameToken(this.Username, this.Password, PasswordOption.SendPlainText);
            BillerDownloadServices.BillerDownloadServices MyBillerDownloadServices = new BillerDownloadServices.BillerDownloadServices();
            MyBillerDownloadServices.Url = this.BillerDownloadServiceVia;
            DefaultProxyBillerDownloadServices(MyBillerDownloadServices);
            // Combines Destination and Via into one EndpointReference, so WSE addresses the
            // message to Destination while sending it over HTTP to Via. new Uri throws
            // UriFormatException on an empty or relative string, and the calling wrapper catches
            // it.
            System.Uri destination;
            destination = new System.Uri(this.BillerDownloadServiceDestination);
            EndpointReference locationDestination = new EndpointReference(destination);
            Uri locationVia;
            locationVia = new Uri(this.BillerDownloadServiceVia);
            locationDestination.Via = locationVia;
            MyBillerDownloadServices.Destination = locationDestination;
            // The token has to be added to RequestSoapContext, which governs the outgoing message,
            // for the credentials to appear in the request header.
            MyBillerDownloadServices.RequestSoapContext.Security.Tokens.Add(token);
            // The security timestamp marks the message as expiring 60 seconds after creation, so a
            // large gap between the client and server clocks can get requests rejected.
            MyBillerDownloadServices.RequestSoapContext.Security.Timestamp.TtlInSeconds = 60;
            return MyBillerDownloadServices;

        }
        /// <summary>
        /// Uploads one invoice file and returns the server's processing result for it. The invoices
        /// argument can be any object with readable public properties named Data, FileType and
        /// TransactionID, read through reflection. A missing property makes InvokeMember throw, and
        /// a null property value throws on ToString; both end in the catch.
        /// </summary>
        public brilefen.UploadInvoice.ProcessedInvoice[] UploadFilesReport(Object invoices, string BillerID)
        {
            try
            {
                // The proxy is applied here, after initialization, because
                // WSEInitializeUploadInvoice does not apply it itself.
                UploadInvoice.UploadInvoice MyUploadInvoice = WSEInitializeUploadInvoice();
                DefaultProxyUploadInvoice(MyUploadInvoice);
                // Data is treated as a file path, not as content: its string form is opened and
                // read whole into bytes. The array built here always holds exactly one Invoice,
                // although the service operation takes an array.
                UploadInvoice.Invoice[] Myinvoices =
                {
                    new UploadInvoice.Invoice()
                    {
                        Data = ConvertToByteArray(invoices.GetType().InvokeMember("Data",System.Reflection.BindingFlags.GetProperty ,null, invoices, null).ToString()),
                        FileType = invoices.GetType().InvokeMember("FileType",System.Reflection.BindingFlags.GetProperty ,null, invoices, null).ToString(),
                        TransactionID = invoices.GetType().InvokeMember("TransactionID",System.Reflection.BindingFlags.GetProperty ,null, invoices, null).ToString()
                    }
                };
                // Calls UploadFilesReport rather than UploadFiles, so the result lists processed
                // invoices with their submit date and processing state.
                return MyUploadInvoice.UploadFilesReport(Myinvoices, BillerID);
            }
            catch (Exception e)
            {
                this.cErrorLast = e.ToString();
                ErrorAdd(cErrorLast);
                return null;
            }

        }

        /// <summary>
        /// Reads the entire file named by fileName into memory in one ReadBytes call. The length is
        /// cast to int, so the method expects files smaller than 2 GB. A missing or unreadable file
        /// throws, and UploadFilesReport catches it.
        /// </summary>
        private byte[] ConvertToByteArray(string fileName)
        {
            System.IO.FileStream stream = null;
            stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
            Byte[] data = reader.ReadBytes((int)stream.Length);
            reader.Close();
            stream.Close();
            return data;
        }

        /// <summary>
        /// Builds the upload client using the same TLS, token, addressing and 60-second timestamp
        /// steps as WSEInitializeBillerDownloadServices, with UploadServiceVia and
        /// UploadServiceDestination. Unlike the other two initializers, it leaves proxy setup to
        /// its caller.
        /// </summary>
        private brilefen.UploadInvoice.UploadInvoice WSEInitializeUploadInvoice()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            UsernameToken token = new UsernameToken(this.Username, this.Password, PasswordOption.SendPlainText);
            UploadInvoice.UploadInvoice MyUploadInvoice = new UploadInvoice.UploadInvoice();
            MyUploadInvoice.Url = UploadServiceVia;
            System.Uri destination;
            destination = new Uri(this.UploadServiceDestination);
            EndpointReference locationDestination = new EndpointReference(destination);
            Uri locationVia;
            locationVia = new Uri(UploadServiceVia);
            locationDestination.Via = locationVia;
            MyUploadInvoice.Destination = locationDestination;
            MyUploadInvoice.RequestSoapContext.Security.Tokens.Add(token);
            MyUploadInvoice.RequestSoapContext.Security.Timestamp.TtlInSeconds = 60;
            return MyUploadInvoice;

        }

        /// <summary>
        /// Lists archived deliveries for an eBillAccountID. From here on the wrappers use the
        /// DownloadInvoice client and its own Report and DownloadFile types, which are separate
        /// from the biller service's same-named types.
        /// </summary>
        public brilefen.DownloadInvoice.Report[] GetArchiveList(string eBillAccountID)
        {
            try
            {
                return WSEInitializeDownloadInvoice().GetArchiveList(eBillAccountID);
            }
            catch (Exception e)
            {
                this.cErrorLast = e.ToString();
                ErrorAdd(this.cErrorLast);
                return null;
            }
        }
        /// <summary>
        /// Downloads the invoice files delivered on DeliveryDate for the account. Suitable dates
        /// come from the Report entries of GetOpenList.
        /// </summary>
        public brilefen.DownloadInvoice.DownloadFile[] GetInvoices(string eBillAccountID, DateTime DeliveryDate)
        {
            try
            {
                return WSEInitializeDownloadInvoice().GetInvoices(eBillAccountID, DeliveryDate);
            }
            catch (Exception e)
            {
                this.cErrorLast = e.ToString();
                ErrorAdd(cErrorLast);
                return null;
            }
        }
        /// <summary>
        /// Archive counterpart of GetInvoices; suitable dates come from GetArchiveList.
        /// </summary>
        public brilefen.DownloadInvoice.DownloadFile[] GetInvoicesArchive(string eBillAccountID, DateTime DeliveryDate)
        {
            try
            {
                return WSEInitializeDownloadInvoice().GetInvoicesArchive(eBillAccountID, DeliveryDate);
            }
            catch (Exception e)
            {
                this.cErrorLast = e.ToString();
                ErrorAdd(cErrorLast);
                return null;
            }
        }
        /// <summary>
        /// Lists open deliveries for the account as Report entries. Returns null on failure, with
        /// the details added to cErrors.
        /// </summary>
        public brilefen.DownloadInvoice.Report[] GetOpenList(string eBillAccountID)
        {
            try
            {
                return WSEInitializeDownloadInvoice().GetOpenList(eBillAccountID);
            }
            catch (Exception e)
            {
                this.cErrorLast = e.ToString();
                ErrorAdd(cErrorLast);
                return null;
            }
        }
        /// <summary>
        /// Downloads PDF files for the account and delivery date, returned as DownloadFile entries
        /// with bytes and file names.
        /// </summary>
        public brilefen.DownloadInvoice.DownloadFile[] GetPDF(string eBillAccountID, DateTime DeliveryDate)
        {
            try
            {
                return WSEInitializeDownloadInvoice().GetPDF(eBillAccountID, DeliveryDate);
            }
            catch (Exception e)
            {
                this.cErrorLast = ( e.ToString());
                ErrorAdd(cErrorLast);
                return null;
            }
        }
        /// <summary>
        /// Archive counterpart of GetPDF, taking the same account and date parameters.
        /// </summary>
        public brilefen.DownloadInvoice.DownloadFile[] GetPDFArchive(string eBillAccountID, DateTime DeliveryDate)
        {
            try
            {
                return WSEInitializeDownloadInvoice().GetPDFArchive(eBillAccountID, DeliveryDate);
            }
            catch (Exception e)
            {
                this.cErrorLast = (e.ToString());
                ErrorAdd(cErrorLast);
                return null;
            }
        }

        /// <summary>
        /// Builds the invoice download client in the same order as
        /// WSEInitializeBillerDownloadServices, including the proxy call, using DownloadServiceVia
        /// and DownloadServiceDestination.
        /// </summary>
        private brilefen.DownloadInvoice.DownloadInvoice WSEInitializeDownloadInvoice()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            UsernameToken token = new UsernameToken(this.Username, this.Password, PasswordOption.SendPlainText);
            DownloadInvoice.DownloadInvoice MyDownloadInvoice = new DownloadInvoice.DownloadInvoice();
            MyDownloadInvoice.Url = DownloadServiceVia;
            DefaultProxyDownloadInvoice(MyDownloadInvoice);
            System.Uri destination;
            destination = new Uri(DownloadServiceDestination);
            EndpointReference locationDestination = new EndpointReference(destination);
            Uri locationVia;
            locationVia = new Uri(DownloadServiceVia);
            locationDestination.Via = locationVia;
            MyDownloadInvoice.Destination = locationDestination;
            MyDownloadInvoice.RequestSoapContext.Security.Tokens.Add(token);
            MyDownloadInvoice.RequestSoapContext.Security.Timestamp.TtlInSeconds = 60;
            return MyDownloadInvoice;

        }
    }







    namespace UploadInvoice
    {



        /// <summary>
        /// The binding name and namespace tie this client to the service description. The SOAP
        /// actions and element namespaces below all use the same namespace, and the server must
        /// recognise them for calls to succeed.
        /// </summary>
        [WebServiceBinding(Name = "UploadInvoiceSoap", Namespace = "http://www.yellowworld.ch")]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        public class UploadInvoice : WebServicesClientProtocol
        {

            /// <summary>
            /// Sets a built-in address. Yellowbill overwrites it with UploadServiceVia, so it only
            /// applies when this class is used directly.
            /// </summary>
            public UploadInvoice() : base()
            {
                this.Url = "https://ebill.yellowworld.ch/B2BWebServices/UploadInvoice.asmx";
            }
            /// <summary>
            /// Invoke serializes invoices and BillerID as a wrapped, literal document request under
            /// the attribute's SOAP action, and the returned array arrives in results[0].
            /// IsNullable = false makes the serializer leave null array items out instead of
            /// writing nil elements.
            /// </summary>
            [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.yellowworld.ch/UploadFiles"
            , RequestNamespace = "http://www.yellowworld.ch"
            , ResponseNamespace = "http://www.yellowworld.ch"
            , Use = System.Web.Services.Description.SoapBindingUse.Literal
            , ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
            [return: System.Xml.Serialization.XmlArrayItem(IsNullable = false)]
            public NotProcessedInvoice[] UploadFiles([System.Xml.Serialization.XmlArrayItem(IsNullable = false)] Invoice[] invoices, string BillerID)
            {
                object[] results = this.Invoke("UploadFiles", new object[] { invoices, BillerID });
                return ((NotProcessedInvoice[])(results[0]));
            }

            /// <summary>
            /// Starts the same request asynchronously. Pass the returned IAsyncResult to
            /// EndUploadFiles, which yields the array UploadFiles would return.
            /// </summary>
            public System.IAsyncResult BeginUploadFiles(Invoice[] invoices, string BillerID, System.AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke(
                    "UploadFiles", new object[] { invoices, BillerID }, callback
                    , asyncState);
            }

            public NotProcessedInvoice[] EndUploadFiles(System.IAsyncResult asyncResult)
            {
                object[] results = this.EndInvoke(asyncResult);
                return ((NotProcessedInvoice[])(results[0]));
            }



            /// <summary>
            /// Takes the same inputs as UploadFiles but answers with ProcessedInvoice entries. This
            /// is the operation Yellowbill calls.
            /// </summary>
            [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.yellowworld.ch/UploadFilesReport"
            , RequestNamespace = "http://www.yellowworld.ch"
            , ResponseNamespace = "http://www.yellowworld.ch"
            , Use = System.Web.Services.Description.SoapBindingUse.Literal
            , ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
            [return: System.Xml.Serialization.XmlArrayItem(IsNullable = false)]
            public ProcessedInvoice[] UploadFilesReport([System.Xml.Serialization.XmlArrayItem(IsNullable = false)] Invoice[] invoices, string BillerID)
            {
                object[] results = this.Invoke("UploadFilesReport", new object[] { invoices, BillerID });
                return ((ProcessedInvoice[])(results[0]));
            }

            /// <summary>
            /// Asynchronous start of UploadFilesReport; finish it with EndUploadFilesReport using
            /// the returned IAsyncResult.
            /// </summary>
            public System.IAsyncResult BeginUploadFilesReport(Invoice[] invoices, string BillerID, System.AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke(
                    "UploadFilesReport", new object[] { invoices, BillerID }, callback
                    , asyncState);
            }

            public ProcessedInvoice[] EndUploadFilesReport(System.IAsyncResult asyncResult)
            {
                object[] results = this.EndInvoke(asyncResult);
                return ((ProcessedInvoice[])(results[0]));
            }
        }
        #region Serializable Object Model
        /// <summary>
        /// Describes one invoice to upload. The field names become XML element names, so renaming a
        /// field changes what is sent.
        /// </summary>
        [XmlType(Namespace = "http://www.yellowworld.ch")]
        public class Invoice
        {

            public string FileType;

            public string TransactionID;

            /// <summary>
            /// The serializer writes these bytes as base64 text in the XML and decodes them on the
            /// way back.
            /// </summary>
            [XmlElement(DataType = "base64Binary")]
            public byte[] Data;
        }



        /// <summary>
        /// The server's answer for each uploaded invoice, which can be matched to the request by
        /// TransactionID.
        /// </summary>
        [XmlType(Namespace = "http://www.yellowworld.ch")]
        public class ProcessedInvoice
        {

            public string FileType;

            public System.DateTime SubmitDate;

            public string TransactionID;

            public string ProcessingState;
        }

        /// <summary>
        /// Returned by UploadFiles; each entry carries only FileType and TransactionID.
        /// </summary>
        [XmlType(Namespace = "http://www.yellowworld.ch")]
        public class NotProcessedInvoice
        {

            public string FileType;

            public string TransactionID;
        }
        #endregion
    }







    namespace DownloadInvoice
    {



        /// <summary>
        /// Client for the account-side download service, with the same binding and namespace
        /// pattern as UploadInvoice.
        /// </summary>
        [WebServiceBinding(Name = "DownloadInvoiceSoap", Namespace = "http://www.yellowworld.ch")]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        public class DownloadInvoice : WebServicesClientProtocol
        {

            /// <summary>
            /// Default address, replaced by DownloadServiceVia when the client is built through
            /// Yellowbill.
            /// </summary>
            public DownloadInvoice() : base()
            {
                this.Url = "https://ebill.yellowworld.ch/B2BWebServices/DownloadInvoice.asmx";
            }

            /// <summary>
            /// Every operation in this client follows one pattern. A synchronous method passes its
            /// parameters to Invoke and casts results[0]; a Begin/End pair provides the
            /// asynchronous form. The object array must list the values in the same order as the
            /// method's parameters, because Invoke matches them by position.
            /// </summary>
            [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.yellowworld.ch/GetOpenList"
            , RequestNamespace = "http://www.yellowworld.ch"
            , ResponseNamespace = "http://www.yellowworld.ch"
            , Use = System.Web.Services.Description.SoapBindingUse.Literal
            , ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
            [return: System.Xml.Serialization.XmlArrayItem(IsNullable = false)]
            public Report[] GetOpenList(string eBillAccountID)
            {
                object[] results = this.Invoke("GetOpenList", new object[] { eBillAccountID });
                return ((Report[])(results[0]));
            }

            /// <summary>
            /// Starts GetOpenList asynchronously. EndGetOpenList must receive the IAsyncResult
            /// returned here.
            /// </summary>
            public System.IAsyncResult BeginGetOpenList(string eBillAccountID, System.AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke(
                    "GetOpenList", new object[] { eBillAccountID }, callback, asyncState
                    );
            }

            public Report[] EndGetOpenList(System.IAsyncResult asyncResult)
            {
                object[] results = this.EndInvoke(asyncResult);
                return ((Report[])(results[0]));
            }



            /// <summary>
            /// Requests the archive list for the account and returns Report entries.
            /// </summary>
            [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.yellowworld.ch/GetArchiveList"
            , RequestNamespace = "http://www.yellowworld.ch"
            , ResponseNamespace = "http://www.yellowworld.ch"
            , Use = System.Web.Services.Description.SoapBindingUse.Literal
            , ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
            [return: System.Xml.Serialization.XmlArrayItem(IsNullable = false)]
            public Report[] GetArchiveList(string eBillAccountID)
            {
                object[] results = this.Invoke("GetArchiveList", new object[] { eBillAccountID });
                return ((Report[])(results[0]));
            }

            public System.IAsyncResult BeginGetArchiveList(string eBillAccountID, System.AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke(
                    "GetArchiveList", new object[] { eBillAccountID }, callback, asyncState
                    );
            }

            public Report[] EndGetArchiveList(System.IAsyncResult asyncResult)
            {
                object[] results = this.EndInvoke(asyncResult);
                return ((Report[])(results[0]));
            }



            /// <summary>
            /// Sends the account ID and DeliveryDate, in that order, and returns the matching
            /// files.
            /// </summary>
            [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.yellowworld.ch/GetInvoices"
            , RequestNamespace = "http://www.yellowworld.ch"
            , ResponseNamespace = "http://www.yellowworld.ch"
            , Use = System.Web.Services.Description.SoapBindingUse.Literal
            , ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
            [return: System.Xml.Serialization.XmlArrayItem(IsNullable = false)]
            public DownloadFile[] GetInvoices(string eBillAccountID, System.DateTime DeliveryDate)
            {
                object[] results = this.Invoke("GetInvoices", new object[] { eBillAccountID, DeliveryDate });
                return ((DownloadFile[])(results[0]));
            }

            public System.IAsyncResult BeginGetInvoices(string eBillAccountID, System.DateTime DeliveryDate, System.AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke(
                    "GetInvoices", new object[] { eBillAccountID, DeliveryDate }, callback
                    , asyncState);
            }

            public DownloadFile[] EndGetInvoices(System.IAsyncResult asyncResult)
            {
                object[] results = this.EndInvoke(asyncResult);
                return ((DownloadFile[])(results[0]));
            }



            /// <summary>
            /// Same parameters as GetInvoices, sent under the GetInvoicesArchive action.
            /// </summary>
            [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.yellowworld.ch/GetInvoicesArchive"
            , RequestNamespace = "http://www.yellowworld.ch"
            , ResponseNamespace = "http://www.yellowworld.ch"
            , Use = System.Web.Services.Description.SoapBindingUse.Literal
            , ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
            [return: System.Xml.Serialization.XmlArrayItem(IsNullable = false)]
            public DownloadFile[] GetInvoicesArchive(string eBillAccountID, System.DateTime DeliveryDate)
            {
                object[] results = this.Invoke("GetInvoicesArchive", new object[] { eBillAccountID, DeliveryDate });
                return ((DownloadFile[])(results[0]));
            }

            public System.IAsyncResult BeginGetInvoicesArchive(string eBillAccountID, System.DateTime DeliveryDate, System.AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke(
                    "GetInvoicesArchive", new object[] { eBillAccountID, DeliveryDate }
                    , callback, asyncState);
            }

            public DownloadFile[] EndGetInvoicesArchive(System.IAsyncResult asyncResult)
            {
                object[] results = this.EndInvoke(asyncResult);
                return ((DownloadFile[])(results[0]));
            }



            /// <summary>
            /// Same parameters as GetInvoices, sent under the GetPDF action.
            /// </summary>
            [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.yellowworld.ch/GetPDF"
            , RequestNamespace = "http://www.yellowworld.ch"
            , ResponseNamespace = "http://www.yellowworld.ch"
            , Use = System.Web.Services.Description.SoapBindingUse.Literal
            , ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
            [return: System.Xml.Serialization.XmlArrayItem(IsNullable = false)]
            public DownloadFile[] GetPDF(string eBillAccountID, System.DateTime DeliveryDate)
            {
                object[] results = this.Invoke("GetPDF", new object[] { eBillAccountID, DeliveryDate });
                return ((DownloadFile[])(results[0]));
            }

            public System.IAsyncResult BeginGetPDF(string eBillAccountID, System.DateTime DeliveryDate, System.AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke(
                    "GetPDF", new object[] { eBillAccountID, DeliveryDate }, callback, asyncState);
            }

            public DownloadFile[] EndGetPDF(System.IAsyncResult asyncResult)
            {
                object[] results = this.EndInvoke(asyncResult);
                return ((DownloadFile[])(results[0]));
            }



            /// <summary>
            /// Same parameters as GetPDF, sent under the GetPDFArchive action.
            /// </summary>
            [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.yellowworld.ch/GetPDFArchive"
            , RequestNamespace = "http://www.yellowworld.ch"
            , ResponseNamespace = "http://www.yellowworld.ch"
            , Use = System.Web.Services.Description.SoapBindingUse.Literal
            , ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
            [return: System.Xml.Serialization.XmlArrayItem(IsNullable = false)]
            public DownloadFile[] GetPDFArchive(string eBillAccountID, System.DateTime DeliveryDate)
            {
                object[] results = this.Invoke("GetPDFArchive", new object[] { eBillAccountID, DeliveryDate });
                return ((DownloadFile[])(results[0]));
            }

            public System.IAsyncResult BeginGetPDFArchive(string eBillAccountID, System.DateTime DeliveryDate, System.AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke(
                    "GetPDFArchive", new object[] { eBillAccountID, DeliveryDate }, callback
                    , asyncState);
            }

            public DownloadFile[] EndGetPDFArchive(System.IAsyncResult asyncResult)
            {
                object[] results = this.EndInvoke(asyncResult);
                return ((DownloadFile[])(results[0]));
            }

        }
        #region Serializable Object Model

        /// <summary>
        /// Summarises one delivery by date, file type and number of files. This type is distinct
        /// from BillerDownloadServices.Report despite having identical fields, so a value of one
        /// cannot be cast to the other.
        /// </summary>
        [XmlType(Namespace = "http://www.yellowworld.ch")]
        public class Report
        {


            public System.DateTime DeliveryDate;

            public string FileType;

            public int Count;
        }


        /// <summary>
        /// One downloaded file: its bytes, base64-encoded on the wire, and the file name the server
        /// sends.
        /// </summary>
        [XmlType(Namespace = "http://www.yellowworld.ch")]
        public class DownloadFile
        {

            [XmlElement(DataType = "base64Binary")]
            public byte[] Data;

            public string Filename;
        }
        #endregion


    }




}



namespace brilefen.BillerDownloadServices
{



    /// <summary>
    /// Client for the biller-side download service, used by Yellowbill's invoice, protocol and
    /// registration methods. It sits in a separate namespace block, but the dotted name places it
    /// in brilefen.BillerDownloadServices, next to the other two client namespaces.
    /// </summary>
    [WebServiceBinding(Name = "BillerDownloadServicesSoap", Namespace = "http://www.yellowworld.ch")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class BillerDownloadServices : WebServicesClientProtocol
    {

        public BillerDownloadServices() : base()
        {
            // Default address, replaced by BillerDownloadServiceVia when the client is built
            // through Yellowbill.
            this.Url = "https://ebill.yellowworld.ch/B2BWebServices/BillerDownloadServices.asmx";
        }

        /// <summary>
        /// Sends BillerID and the ArchiveData flag as a wrapped request and returns Report entries.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.yellowworld.ch/GetInvoiceList"
        , RequestNamespace = "http://www.yellowworld.ch"
        , ResponseNamespace = "http://www.yellowworld.ch"
        , Use = System.Web.Services.Description.SoapBindingUse.Literal
        , ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItem(IsNullable = false)]
        public Report[] GetInvoiceList(string BillerID, bool ArchiveData)
        {
            object[] results = this.Invoke("GetInvoiceList", new object[] { BillerID, ArchiveData });
            return ((Report[])(results[0]));
        }

        public System.IAsyncResult BeginGetInvoiceList(string BillerID, bool ArchiveData, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke(
                "GetInvoiceList", new object[] { BillerID, ArchiveData }, callback, asyncState);
        }

        public Report[] EndGetInvoiceList(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((Report[])(results[0]));
        }

        /// <summary>
        /// Sends BillerID, DeliveryDate and ArchiveData, in that order, and returns the matching
        /// files.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.yellowworld.ch/GetInvoice"
        , RequestNamespace = "http://www.yellowworld.ch"
        , ResponseNamespace = "http://www.yellowworld.ch"
        , Use = System.Web.Services.Description.SoapBindingUse.Literal
        , ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItem(IsNullable = false)]
        public DownloadFile[] GetInvoice(string BillerID, System.DateTime DeliveryDate, bool ArchiveData)
        {
            object[] results = this.Invoke("GetInvoice", new object[] { BillerID, DeliveryDate, ArchiveData });
            return ((DownloadFile[])(results[0]));
        }
        public System.IAsyncResult BeginGetInvoice(string BillerID, System.DateTime DeliveryDate, bool ArchiveData, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke(
                "GetInvoice", new object[] { BillerID, DeliveryDate, ArchiveData }, callback, asyncState);
        }

        public DownloadFile[] EndGetInvoice(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((DownloadFile[])(results[0]));
        }

        /// <summary>
        /// Returns ProtocolReport entries, which carry CreateDate and FileType but no count.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.yellowworld.ch/GetProcessProtocolList"
            , RequestNamespace = "http://www.yellowworld.ch"
            , ResponseNamespace = "http://www.yellowworld.ch"
            , Use = System.Web.Services.Description.SoapBindingUse.Literal
            , ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItem(IsNullable = false)]
        public ProtocolReport[] GetProcessProtocolList(string BillerID, bool ArchiveData)
        {
            object[] results = this.Invoke("GetProcessProtocolList", new object[] { BillerID, ArchiveData });
            return ((ProtocolReport[])(results[0]));
        }

        public System.IAsyncResult BeginGetProcessProtocolList(string BillerID, bool ArchiveData, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke(
                "GetProcessProtocolList", new object[] { BillerID, ArchiveData }
                , callback, asyncState);
        }

        public ProtocolReport[] EndGetProcessProtocolList(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProtocolReport[])(results[0]));
        }

        /// <summary>
        /// CreateDate, usually taken from a GetProcessProtocolList entry, selects which protocol
        /// files come back.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.yellowworld.ch/GetProcessProtocol"
        , RequestNamespace = "http://www.yellowworld.ch"
        , ResponseNamespace = "http://www.yellowworld.ch"
        , Use = System.Web.Services.Description.SoapBindingUse.Literal
        , ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItem(IsNullable = false)]
        public DownloadFile[] GetProcessProtocol(string BillerID, System.DateTime CreateDate, bool ArchiveData)
        {
            object[] results = this.Invoke("GetProcessProtocol", new object[] { BillerID, CreateDate, ArchiveData });
            return ((DownloadFile[])(results[0]));
        }

        public System.IAsyncResult BeginGetProcessProtocol(string BillerID, System.DateTime CreateDate, bool ArchiveData, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("GetProcessProtocol", new object[] { BillerID, CreateDate, ArchiveData }
                , callback, asyncState);
        }

        public DownloadFile[] EndGetProcessProtocol(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((DownloadFile[])(results[0]));
        }

        /// <summary>
        /// Same parameters and result type as GetProcessProtocolList, sent under the
        /// GetRegistrationList action.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.yellowworld.ch/GetRegistrationList"
        , RequestNamespace = "http://www.yellowworld.ch"
        , ResponseNamespace = "http://www.yellowworld.ch"
        , Use = System.Web.Services.Description.SoapBindingUse.Literal
        , ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItem(IsNullable = false)]
        public ProtocolReport[] GetRegistrationList(string BillerID, bool ArchiveData)
        {
            object[] results = this.Invoke("GetRegistrationList", new object[] { BillerID, ArchiveData });
            return ((ProtocolReport[])(results[0]));
        }

        public System.IAsyncResult BeginGetRegistrationList(string BillerID, bool ArchiveData, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("GetRegistrationList", new object[] { BillerID, ArchiveData }
                , callback, asyncState);
        }

        public ProtocolReport[] EndGetRegistrationList(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProtocolReport[])(results[0]));
        }

        /// <summary>
        /// Same parameters as GetProcessProtocol, sent under the GetRegistration action; returns
        /// registration files.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.yellowworld.ch/GetRegistration"
        , RequestNamespace = "http://www.yellowworld.ch"
        , ResponseNamespace = "http://www.yellowworld.ch"
        , Use = System.Web.Services.Description.SoapBindingUse.Literal
        , ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItem(IsNullable = false)]
        public DownloadFile[] GetRegistration(string BillerID, System.DateTime CreateDate, bool ArchiveData)
        {
            object[] results = this.Invoke("GetRegistration", new object[] { BillerID, CreateDate, ArchiveData });
            return ((DownloadFile[])(results[0]));
        }

        public System.IAsyncResult BeginGetRegistration(string BillerID, System.DateTime CreateDate, bool ArchiveData, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("GetRegistration", new object[] { BillerID, CreateDate, ArchiveData }, callback
                , asyncState);
        }

        public DownloadFile[] EndGetRegistration(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((DownloadFile[])(results[0]));
        }
    }

    #region Serializable Object Model

    /// <summary>
    /// Delivery summary for the biller service, distinct from the DownloadInvoice.Report type.
    /// </summary>
    [XmlType(Namespace = "http://www.yellowworld.ch")]
    public class Report
    {



        public System.DateTime DeliveryDate;

        public string FileType;

        public int Count;
    }

    /// <summary>
    /// Protocol or registration list entry. CreateDate is the value to pass back when requesting
    /// the matching files.
    /// </summary>
    [XmlType(Namespace = "http://www.yellowworld.ch")]
    public class ProtocolReport
    {
        public System.DateTime CreateDate;

        public string FileType;
    }

    /// <summary>
    /// Downloaded file for the biller service. It is shaped like DownloadInvoice.DownloadFile but
    /// is a separate type.
    /// </summary>
    [XmlType(Namespace = "http://www.yellowworld.ch")]
    public class DownloadFile
    {

        /// <summary>
        /// Carried as base64 text in the XML and decoded into bytes by the serializer.
        /// </summary>
        [XmlElement(DataType = "base64Binary")]
        public byte[] Data;

        public string Filename;
    }
    #endregion
}
