namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Avaloq {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    // The rest of the authenticator SOAP proxy whose enums and delegates stand in Reference.cs: the
    // client with the operations AvaloqProtocol calls, its message types and the event arguments
    // that the delegates name. authenticate is called once per credential; the server keeps the
    // state of the login in its session (cookies), getSession returns that session's id and logout
    // ends it.

    /// <remarks/>
    [WebServiceBinding(Name="AuthenticatorServiceSoapBinding", Namespace="http://authenticator.services.webservice.medusa.ergon.ch/")]
    public partial class AuthenticatorService : SoapHttpClientProtocol {

        private const string ServiceNamespace = "http://authenticator.services.webservice.medusa.ergon.ch/";

        /// <remarks/>
        public AuthenticatorService(string url) {
            this.Url = url;
        }

        /// <remarks/>
        [SoapDocumentMethod("", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public authenticationResult authenticate([XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] credential credential) {
            object[] results = this.Invoke("authenticate", new object[] {credential});
            return ((authenticationResult)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string getSession() {
            object[] results = this.Invoke("getSession", new object[0]);
            return ((string)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void logout() {
            this.Invoke("logout", new object[0]);
        }
    }

    /// <remarks/>
    [XmlType(Namespace="http://authenticator.services.webservice.medusa.ergon.ch/")]
    public partial class credential {

        /// <remarks/>
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public credentialType type;

        /// <remarks/>
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string user;

        /// <remarks/>
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string password;

        /// <remarks>The token, or the response to a challenge.</remarks>
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string token;

        /// <remarks>The index of the chosen entry, for SELECTION.</remarks>
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int selection;
    }

    /// <remarks/>
    [XmlType(Namespace="http://authenticator.services.webservice.medusa.ergon.ch/")]
    public partial class authenticationResult {

        /// <remarks/>
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public resultType result;

        /// <remarks>The challenge text of a MATRIX_CHALLENGE, INDEX_CHALLENGE or STRING_CHALLENGE.</remarks>
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string challenge;

        /// <remarks>The entries to choose from for USER_CHOICE_REQUIRED and MTAN_NUMBER_CHOICE_REQUIRED.</remarks>
        [XmlElement("choices", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] choices;
    }

    /// <remarks/>
    public partial class authenticateCompletedEventArgs : AsyncCompletedEventArgs {

        private object[] results;

        internal authenticateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public authenticationResult Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((authenticationResult)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class getSessionCompletedEventArgs : AsyncCompletedEventArgs {

        private object[] results;

        internal getSessionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
