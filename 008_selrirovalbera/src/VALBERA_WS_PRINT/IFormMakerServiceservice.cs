namespace selriro_valbera.VALBERA_WS_PRINT {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4927")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="IFormMakerServicebinding", Namespace="http://tempuri.org/")]
    public class IFormMakerServiceservice : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FormMakerServiceIntf-IFormMakerService#printFormById", RequestNamespace="urn:FormMakerServiceIntf-IFormMakerService", ResponseNamespace="urn:FormMakerServiceIntf-IFormMakerService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string printFormById(string URL, string user, string password, int formId, int numberOfCopies, string variableData, string prefix) {
            object[] results = this.Invoke("printFormById", new object[] {
                        URL,
                        user,
                        password,
                        formId,
                        numberOfCopies,
                        variableData,
                        prefix});
            return ((string)(results[0]));
        }
    }
}
