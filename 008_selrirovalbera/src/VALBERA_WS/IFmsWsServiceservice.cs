namespace selriro_valbera.VALBERA_WS {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="IFmsWsServicebinding", Namespace="http://tempuri.org/")]
    public class IFmsWsServiceservice : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback ListPagesOperationCompleted;
        
        private System.Threading.SendOrPostCallback ListPages2OperationCompleted;
        
        private System.Threading.SendOrPostCallback ListPages3OperationCompleted;
        
        private System.Threading.SendOrPostCallback ListPages4OperationCompleted;
        
        private System.Threading.SendOrPostCallback ListPagesByDocumentOperationCompleted;
        
        private System.Threading.SendOrPostCallback ListPages4IndexedOperationCompleted;
        
        private System.Threading.SendOrPostCallback ListPagesByDocumentIndexedOperationCompleted;
        
        private System.Threading.SendOrPostCallback ListPagesByDocumentByBookNumberIndexedOperationCompleted;
        
        private System.Threading.SendOrPostCallback ListPagesByDocumentByBookNumberOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExtractPageDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExtractPageAreasOperationCompleted;
        
        private System.Threading.SendOrPostCallback LogUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback ListDocumentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExtractDocumentAreasOperationCompleted;
        
        private System.Threading.SendOrPostCallback LogoutOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExtractDocumentAreasOsTypeOperationCompleted;
        
        private System.Threading.SendOrPostCallback ImportValidationOperationCompleted;
        
        private System.Threading.SendOrPostCallback PrintToPdfOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetExtractedOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExtractPageBackgroundOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExtractPageStrokesOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeletePageOperationCompleted;
        
        private System.Threading.SendOrPostCallback TreatPageOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDefinitionFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteFormOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPageLocationOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDocumentNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetXmlApiOperationCompleted;
        
        private System.Threading.SendOrPostCallback ListAllDocumentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback ListProfilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback ListUsersOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateProfileOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateProfileOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateProfileDocumentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteProfileOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateUserPensOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback ListResourcesOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateResourceOperationCompleted;
        
        private System.Threading.SendOrPostCallback TestResourceOperationCompleted;
        
        private System.Threading.SendOrPostCallback LoadResourceOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateResourceOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateRegExListOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteResourceOperationCompleted;
        
        private System.Threading.SendOrPostCallback CountCopyNumbersOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public IFmsWsServiceservice() {
            this.Url = global::selriro_valbera.Properties.Settings.Default.selriro_valbera_VALBERA_WS_IFmsWsServiceservice;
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
        
        /// <remarks/>
        public event ListPagesCompletedEventHandler ListPagesCompleted;

        /// <remarks/>
        public event ListPages2CompletedEventHandler ListPages2Completed;

        /// <remarks/>
        public event ListPages3CompletedEventHandler ListPages3Completed;

        /// <remarks/>
        public event ListPages4CompletedEventHandler ListPages4Completed;

        /// <remarks/>
        public event ListPagesByDocumentCompletedEventHandler ListPagesByDocumentCompleted;

        /// <remarks/>
        public event ListPages4IndexedCompletedEventHandler ListPages4IndexedCompleted;
        
        /// <remarks/>
        public event ListPagesByDocumentIndexedCompletedEventHandler ListPagesByDocumentIndexedCompleted;
        
        /// <remarks/>
        public event ListPagesByDocumentByBookNumberIndexedCompletedEventHandler ListPagesByDocumentByBookNumberIndexedCompleted;
        
        /// <remarks/>
        public event ListPagesByDocumentByBookNumberCompletedEventHandler ListPagesByDocumentByBookNumberCompleted;
        
        /// <remarks/>
        public event ExtractPageDataCompletedEventHandler ExtractPageDataCompleted;
        
        /// <remarks/>
        public event ExtractPageAreasCompletedEventHandler ExtractPageAreasCompleted;
        
        /// <remarks/>
        public event LogUserCompletedEventHandler LogUserCompleted;
        
        /// <remarks/>
        public event ListDocumentsCompletedEventHandler ListDocumentsCompleted;
        
        /// <remarks/>
        public event ExtractDocumentAreasCompletedEventHandler ExtractDocumentAreasCompleted;
        
        /// <remarks/>
        public event LogoutCompletedEventHandler LogoutCompleted;
        
        /// <remarks/>
        public event ExtractDocumentAreasOsTypeCompletedEventHandler ExtractDocumentAreasOsTypeCompleted;
        
        /// <remarks/>
        public event ImportValidationCompletedEventHandler ImportValidationCompleted;
        
        /// <remarks/>
        public event PrintToPdfCompletedEventHandler PrintToPdfCompleted;
        
        /// <remarks/>
        public event SetExtractedCompletedEventHandler SetExtractedCompleted;
        
        /// <remarks/>
        public event ExtractPageBackgroundCompletedEventHandler ExtractPageBackgroundCompleted;
        
        /// <remarks/>
        public event ExtractPageStrokesCompletedEventHandler ExtractPageStrokesCompleted;
        
        /// <remarks/>
        public event DeletePageCompletedEventHandler DeletePageCompleted;
        
        /// <remarks/>
        public event TreatPageCompletedEventHandler TreatPageCompleted;
        
        /// <remarks/>
        public event GetDefinitionFileCompletedEventHandler GetDefinitionFileCompleted;
        
        /// <remarks/>
        public event DeleteFormCompletedEventHandler DeleteFormCompleted;
        
        /// <remarks/>
        public event GetPageLocationCompletedEventHandler GetPageLocationCompleted;
        
        /// <remarks/>
        public event GetDocumentNameCompletedEventHandler GetDocumentNameCompleted;
        
        /// <remarks/>
        public event GetXmlApiCompletedEventHandler GetXmlApiCompleted;
        
        /// <remarks/>
        public event ListAllDocumentsCompletedEventHandler ListAllDocumentsCompleted;
        
        /// <remarks/>
        public event ListProfilesCompletedEventHandler ListProfilesCompleted;
        
        /// <remarks/>
        public event ListUsersCompletedEventHandler ListUsersCompleted;
        
        /// <remarks/>
        public event CreateProfileCompletedEventHandler CreateProfileCompleted;
        
        /// <remarks/>
        public event UpdateProfileCompletedEventHandler UpdateProfileCompleted;
        
        /// <remarks/>
        public event UpdateProfileDocumentsCompletedEventHandler UpdateProfileDocumentsCompleted;
        
        /// <remarks/>
        public event DeleteProfileCompletedEventHandler DeleteProfileCompleted;
        
        /// <remarks/>
        public event CreateUserCompletedEventHandler CreateUserCompleted;
        
        /// <remarks/>
        public event UpdateUserCompletedEventHandler UpdateUserCompleted;
        
        /// <remarks/>
        public event UpdateUserPensCompletedEventHandler UpdateUserPensCompleted;
        
        /// <remarks/>
        public event DeleteUserCompletedEventHandler DeleteUserCompleted;
        
        /// <remarks/>
        public event ListResourcesCompletedEventHandler ListResourcesCompleted;
        
        /// <remarks/>
        public event CreateResourceCompletedEventHandler CreateResourceCompleted;
        
        /// <remarks/>
        public event TestResourceCompletedEventHandler TestResourceCompleted;
        
        /// <remarks/>
        public event LoadResourceCompletedEventHandler LoadResourceCompleted;
        
        /// <remarks/>
        public event UpdateResourceCompletedEventHandler UpdateResourceCompleted;
        
        /// <remarks/>
        public event CreateRegExListCompletedEventHandler CreateRegExListCompleted;
        
        /// <remarks/>
        public event DeleteResourceCompletedEventHandler DeleteResourceCompleted;
        
        /// <remarks/>
        public event CountCopyNumbersCompletedEventHandler CountCopyNumbersCompleted;

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ListPages", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ListPages(string OutFormat, bool DataExtracted, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil) {
            object[] results = this.Invoke("ListPages", new object[] {
                        OutFormat,
                        DataExtracted,
                        Sorted,
                        DateFrom,
                        DateUntil});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ListPagesAsync(string OutFormat, bool DataExtracted, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil) {
            this.ListPagesAsync(OutFormat, DataExtracted, Sorted, DateFrom, DateUntil, null);
        }
        
        /// <remarks/>
        public void ListPagesAsync(string OutFormat, bool DataExtracted, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil, object userState) {
            if ((this.ListPagesOperationCompleted == null)) {
                this.ListPagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListPagesOperationCompleted);
            }
            this.InvokeAsync("ListPages", new object[] {
                        OutFormat,
                        DataExtracted,
                        Sorted,
                        DateFrom,
                        DateUntil}, this.ListPagesOperationCompleted, userState);
        }
        
        private void OnListPagesOperationCompleted(object arg) {
            if ((this.ListPagesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListPagesCompleted(this, new ListPagesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ListPages2", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ListPages2(string OutFormat, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil) {
            object[] results = this.Invoke("ListPages2", new object[] {
                        OutFormat,
                        Sorted,
                        DateFrom,
                        DateUntil});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ListPages2Async(string OutFormat, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil) {
            this.ListPages2Async(OutFormat, Sorted, DateFrom, DateUntil, null);
        }
        
        /// <remarks/>
        public void ListPages2Async(string OutFormat, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil, object userState) {
            if ((this.ListPages2OperationCompleted == null)) {
                this.ListPages2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnListPages2OperationCompleted);
            }
            this.InvokeAsync("ListPages2", new object[] {
                        OutFormat,
                        Sorted,
                        DateFrom,
                        DateUntil}, this.ListPages2OperationCompleted, userState);
        }
        
        private void OnListPages2OperationCompleted(object arg) {
            if ((this.ListPages2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListPages2Completed(this, new ListPages2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ListPages3", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ListPages3(string OutFormat, int DataExtracted, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil) {
            object[] results = this.Invoke("ListPages3", new object[] {
                        OutFormat,
                        DataExtracted,
                        Sorted,
                        DateFrom,
                        DateUntil});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ListPages3Async(string OutFormat, int DataExtracted, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil) {
            this.ListPages3Async(OutFormat, DataExtracted, Sorted, DateFrom, DateUntil, null);
        }
        
        /// <remarks/>
        public void ListPages3Async(string OutFormat, int DataExtracted, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil, object userState) {
            if ((this.ListPages3OperationCompleted == null)) {
                this.ListPages3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnListPages3OperationCompleted);
            }
            this.InvokeAsync("ListPages3", new object[] {
                        OutFormat,
                        DataExtracted,
                        Sorted,
                        DateFrom,
                        DateUntil}, this.ListPages3OperationCompleted, userState);
        }
        
        private void OnListPages3OperationCompleted(object arg) {
            if ((this.ListPages3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListPages3Completed(this, new ListPages3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ListPages4", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ListPages4(string OutFormat, int DataExtracted, int DataValidated, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil) {
            object[] results = this.Invoke("ListPages4", new object[] {
                        OutFormat,
                        DataExtracted,
                        DataValidated,
                        Sorted,
                        DateFrom,
                        DateUntil});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ListPages4Async(string OutFormat, int DataExtracted, int DataValidated, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil) {
            this.ListPages4Async(OutFormat, DataExtracted, DataValidated, Sorted, DateFrom, DateUntil, null);
        }
        
        /// <remarks/>
        public void ListPages4Async(string OutFormat, int DataExtracted, int DataValidated, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil, object userState) {
            if ((this.ListPages4OperationCompleted == null)) {
                this.ListPages4OperationCompleted = new System.Threading.SendOrPostCallback(this.OnListPages4OperationCompleted);
            }
            this.InvokeAsync("ListPages4", new object[] {
                        OutFormat,
                        DataExtracted,
                        DataValidated,
                        Sorted,
                        DateFrom,
                        DateUntil}, this.ListPages4OperationCompleted, userState);
        }
        
        private void OnListPages4OperationCompleted(object arg) {
            if ((this.ListPages4Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListPages4Completed(this, new ListPages4CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ListPagesByDocument", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ListPagesByDocument(string OutFormat, int docId, int DataExtracted, int DataValidated, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil) {
            object[] results = this.Invoke("ListPagesByDocument", new object[] {
                        OutFormat,
                        docId,
                        DataExtracted,
                        DataValidated,
                        Sorted,
                        DateFrom,
                        DateUntil});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ListPagesByDocumentAsync(string OutFormat, int docId, int DataExtracted, int DataValidated, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil) {
            this.ListPagesByDocumentAsync(OutFormat, docId, DataExtracted, DataValidated, Sorted, DateFrom, DateUntil, null);
        }
        
        /// <remarks/>
        public void ListPagesByDocumentAsync(string OutFormat, int docId, int DataExtracted, int DataValidated, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil, object userState) {
            if ((this.ListPagesByDocumentOperationCompleted == null)) {
                this.ListPagesByDocumentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListPagesByDocumentOperationCompleted);
            }
            this.InvokeAsync("ListPagesByDocument", new object[] {
                        OutFormat,
                        docId,
                        DataExtracted,
                        DataValidated,
                        Sorted,
                        DateFrom,
                        DateUntil}, this.ListPagesByDocumentOperationCompleted, userState);
        }
        
        private void OnListPagesByDocumentOperationCompleted(object arg) {
            if ((this.ListPagesByDocumentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListPagesByDocumentCompleted(this, new ListPagesByDocumentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ListPages4Indexed", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ListPages4Indexed(string OutFormat, int DataExtracted, int DataValidated, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil) {
            object[] results = this.Invoke("ListPages4Indexed", new object[] {
                        OutFormat,
                        DataExtracted,
                        DataValidated,
                        Sorted,
                        DateFrom,
                        DateUntil});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ListPages4IndexedAsync(string OutFormat, int DataExtracted, int DataValidated, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil) {
            this.ListPages4IndexedAsync(OutFormat, DataExtracted, DataValidated, Sorted, DateFrom, DateUntil, null);
        }
        
        /// <remarks/>
        public void ListPages4IndexedAsync(string OutFormat, int DataExtracted, int DataValidated, bool Sorted, System.DateTime DateFrom, System.DateTime DateUntil, object userState) {
            if ((this.ListPages4IndexedOperationCompleted == null)) {
                this.ListPages4IndexedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListPages4IndexedOperationCompleted);
            }
            this.InvokeAsync("ListPages4Indexed", new object[] {
                        OutFormat,
                        DataExtracted,
                        DataValidated,
                        Sorted,
                        DateFrom,
                        DateUntil}, this.ListPages4IndexedOperationCompleted, userState);
        }
        
        private void OnListPages4IndexedOperationCompleted(object arg) {
            if ((this.ListPages4IndexedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListPages4IndexedCompleted(this, new ListPages4IndexedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ListPagesByDocumentIndexed", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ListPagesByDocumentIndexed(string OutFormat, int docId, int DataExtracted, int DataValidated, System.DateTime DateFrom, System.DateTime DateUntil) {
            object[] results = this.Invoke("ListPagesByDocumentIndexed", new object[] {
                        OutFormat,
                        docId,
                        DataExtracted,
                        DataValidated,
                        DateFrom,
                        DateUntil});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ListPagesByDocumentIndexedAsync(string OutFormat, int docId, int DataExtracted, int DataValidated, System.DateTime DateFrom, System.DateTime DateUntil) {
            this.ListPagesByDocumentIndexedAsync(OutFormat, docId, DataExtracted, DataValidated, DateFrom, DateUntil, null);
        }
        
        /// <remarks/>
        public void ListPagesByDocumentIndexedAsync(string OutFormat, int docId, int DataExtracted, int DataValidated, System.DateTime DateFrom, System.DateTime DateUntil, object userState) {
            if ((this.ListPagesByDocumentIndexedOperationCompleted == null)) {
                this.ListPagesByDocumentIndexedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListPagesByDocumentIndexedOperationCompleted);
            }
            this.InvokeAsync("ListPagesByDocumentIndexed", new object[] {
                        OutFormat,
                        docId,
                        DataExtracted,
                        DataValidated,
                        DateFrom,
                        DateUntil}, this.ListPagesByDocumentIndexedOperationCompleted, userState);
        }
        
        private void OnListPagesByDocumentIndexedOperationCompleted(object arg) {
            if ((this.ListPagesByDocumentIndexedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListPagesByDocumentIndexedCompleted(this, new ListPagesByDocumentIndexedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ListPagesByDocumentByBookNumberIndexed", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ListPagesByDocumentByBookNumberIndexed(string OutFormat, int docId, string bookNumber) {
            object[] results = this.Invoke("ListPagesByDocumentByBookNumberIndexed", new object[] {
                        OutFormat,
                        docId,
                        bookNumber});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ListPagesByDocumentByBookNumberIndexedAsync(string OutFormat, int docId, string bookNumber) {
            this.ListPagesByDocumentByBookNumberIndexedAsync(OutFormat, docId, bookNumber, null);
        }
        
        /// <remarks/>
        public void ListPagesByDocumentByBookNumberIndexedAsync(string OutFormat, int docId, string bookNumber, object userState) {
            if ((this.ListPagesByDocumentByBookNumberIndexedOperationCompleted == null)) {
                this.ListPagesByDocumentByBookNumberIndexedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListPagesByDocumentByBookNumberIndexedOperationCompleted);
            }
            this.InvokeAsync("ListPagesByDocumentByBookNumberIndexed", new object[] {
                        OutFormat,
                        docId,
                        bookNumber}, this.ListPagesByDocumentByBookNumberIndexedOperationCompleted, userState);
        }
        
        private void OnListPagesByDocumentByBookNumberIndexedOperationCompleted(object arg) {
            if ((this.ListPagesByDocumentByBookNumberIndexedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListPagesByDocumentByBookNumberIndexedCompleted(this, new ListPagesByDocumentByBookNumberIndexedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ListPagesByDocumentByBookNumber", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ListPagesByDocumentByBookNumber(string OutFormat, int docId, string bookNumber) {
            object[] results = this.Invoke("ListPagesByDocumentByBookNumber", new object[] {
                        OutFormat,
                        docId,
                        bookNumber});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ListPagesByDocumentByBookNumberAsync(string OutFormat, int docId, string bookNumber) {
            this.ListPagesByDocumentByBookNumberAsync(OutFormat, docId, bookNumber, null);
        }
        
        /// <remarks/>
        public void ListPagesByDocumentByBookNumberAsync(string OutFormat, int docId, string bookNumber, object userState) {
            if ((this.ListPagesByDocumentByBookNumberOperationCompleted == null)) {
                this.ListPagesByDocumentByBookNumberOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListPagesByDocumentByBookNumberOperationCompleted);
            }
            this.InvokeAsync("ListPagesByDocumentByBookNumber", new object[] {
                        OutFormat,
                        docId,
                        bookNumber}, this.ListPagesByDocumentByBookNumberOperationCompleted, userState);
        }
        
        private void OnListPagesByDocumentByBookNumberOperationCompleted(object arg) {
            if ((this.ListPagesByDocumentByBookNumberCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListPagesByDocumentByBookNumberCompleted(this, new ListPagesByDocumentByBookNumberCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ExtractPageData", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ExtractPageData(string OSId, string OutFormat, bool Picture, string PictureFormat, bool Validated, string ValidatedVersion, bool FileData, bool FileSrc, bool setExtracted) {
            object[] results = this.Invoke("ExtractPageData", new object[] {
                        OSId,
                        OutFormat,
                        Picture,
                        PictureFormat,
                        Validated,
                        ValidatedVersion,
                        FileData,
                        FileSrc,
                        setExtracted});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ExtractPageDataAsync(string OSId, string OutFormat, bool Picture, string PictureFormat, bool Validated, string ValidatedVersion, bool FileData, bool FileSrc, bool setExtracted) {
            this.ExtractPageDataAsync(OSId, OutFormat, Picture, PictureFormat, Validated, ValidatedVersion, FileData, FileSrc, setExtracted, null);
        }
        
        /// <remarks/>
        public void ExtractPageDataAsync(string OSId, string OutFormat, bool Picture, string PictureFormat, bool Validated, string ValidatedVersion, bool FileData, bool FileSrc, bool setExtracted, object userState) {
            if ((this.ExtractPageDataOperationCompleted == null)) {
                this.ExtractPageDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExtractPageDataOperationCompleted);
            }
            this.InvokeAsync("ExtractPageData", new object[] {
                        OSId,
                        OutFormat,
                        Picture,
                        PictureFormat,
                        Validated,
                        ValidatedVersion,
                        FileData,
                        FileSrc,
                        setExtracted}, this.ExtractPageDataOperationCompleted, userState);
        }
        
        private void OnExtractPageDataOperationCompleted(object arg) {
            if ((this.ExtractPageDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ExtractPageDataCompleted(this, new ExtractPageDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ExtractPageAreas", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ExtractPageAreas(string OSId, string OutFormat) {
            object[] results = this.Invoke("ExtractPageAreas", new object[] {
                        OSId,
                        OutFormat});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ExtractPageAreasAsync(string OSId, string OutFormat) {
            this.ExtractPageAreasAsync(OSId, OutFormat, null);
        }
        
        /// <remarks/>
        public void ExtractPageAreasAsync(string OSId, string OutFormat, object userState) {
            if ((this.ExtractPageAreasOperationCompleted == null)) {
                this.ExtractPageAreasOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExtractPageAreasOperationCompleted);
            }
            this.InvokeAsync("ExtractPageAreas", new object[] {
                        OSId,
                        OutFormat}, this.ExtractPageAreasOperationCompleted, userState);
        }
        
        private void OnExtractPageAreasOperationCompleted(object arg) {
            if ((this.ExtractPageAreasCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ExtractPageAreasCompleted(this, new ExtractPageAreasCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#LogUser", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public bool LogUser(string Login, string Password) {
            object[] results = this.Invoke("LogUser", new object[] {
                        Login,
                        Password});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void LogUserAsync(string Login, string Password) {
            this.LogUserAsync(Login, Password, null);
        }
        
        /// <remarks/>
        public void LogUserAsync(string Login, string Password, object userState) {
            if ((this.LogUserOperationCompleted == null)) {
                this.LogUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLogUserOperationCompleted);
            }
            this.InvokeAsync("LogUser", new object[] {
                        Login,
                        Password}, this.LogUserOperationCompleted, userState);
        }
        
        private void OnLogUserOperationCompleted(object arg) {
            if ((this.LogUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LogUserCompleted(this, new LogUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ListDocuments", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ListDocuments(string OutFormat) {
            object[] results = this.Invoke("ListDocuments", new object[] {
                        OutFormat});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ListDocumentsAsync(string OutFormat) {
            this.ListDocumentsAsync(OutFormat, null);
        }
        
        /// <remarks/>
        public void ListDocumentsAsync(string OutFormat, object userState) {
            if ((this.ListDocumentsOperationCompleted == null)) {
                this.ListDocumentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListDocumentsOperationCompleted);
            }
            this.InvokeAsync("ListDocuments", new object[] {
                        OutFormat}, this.ListDocumentsOperationCompleted, userState);
        }
        
        private void OnListDocumentsOperationCompleted(object arg) {
            if ((this.ListDocumentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListDocumentsCompleted(this, new ListDocumentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ExtractDocumentAreas", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ExtractDocumentAreas(int docId, string OutFormat) {
            object[] results = this.Invoke("ExtractDocumentAreas", new object[] {
                        docId,
                        OutFormat});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ExtractDocumentAreasAsync(int docId, string OutFormat) {
            this.ExtractDocumentAreasAsync(docId, OutFormat, null);
        }
        
        /// <remarks/>
        public void ExtractDocumentAreasAsync(int docId, string OutFormat, object userState) {
            if ((this.ExtractDocumentAreasOperationCompleted == null)) {
                this.ExtractDocumentAreasOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExtractDocumentAreasOperationCompleted);
            }
            this.InvokeAsync("ExtractDocumentAreas", new object[] {
                        docId,
                        OutFormat}, this.ExtractDocumentAreasOperationCompleted, userState);
        }
        
        private void OnExtractDocumentAreasOperationCompleted(object arg) {
            if ((this.ExtractDocumentAreasCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ExtractDocumentAreasCompleted(this, new ExtractDocumentAreasCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#Logout", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        public void Logout() {
            this.Invoke("Logout", new object[0]);
        }
        
        /// <remarks/>
        public void LogoutAsync() {
            this.LogoutAsync(null);
        }
        
        /// <remarks/>
        public void LogoutAsync(object userState) {
            if ((this.LogoutOperationCompleted == null)) {
                this.LogoutOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLogoutOperationCompleted);
            }
            this.InvokeAsync("Logout", new object[0], this.LogoutOperationCompleted, userState);
        }
        
        private void OnLogoutOperationCompleted(object arg) {
            if ((this.LogoutCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LogoutCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ExtractDocumentAreasOsType", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ExtractDocumentAreasOsType(int docId, string OutFormat) {
            object[] results = this.Invoke("ExtractDocumentAreasOsType", new object[] {
                        docId,
                        OutFormat});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ExtractDocumentAreasOsTypeAsync(int docId, string OutFormat) {
            this.ExtractDocumentAreasOsTypeAsync(docId, OutFormat, null);
        }
        
        /// <remarks/>
        public void ExtractDocumentAreasOsTypeAsync(int docId, string OutFormat, object userState) {
            if ((this.ExtractDocumentAreasOsTypeOperationCompleted == null)) {
                this.ExtractDocumentAreasOsTypeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExtractDocumentAreasOsTypeOperationCompleted);
            }
            this.InvokeAsync("ExtractDocumentAreasOsType", new object[] {
                        docId,
                        OutFormat}, this.ExtractDocumentAreasOsTypeOperationCompleted, userState);
        }
        
        private void OnExtractDocumentAreasOsTypeOperationCompleted(object arg) {
            if ((this.ExtractDocumentAreasOsTypeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ExtractDocumentAreasOsTypeCompleted(this, new ExtractDocumentAreasOsTypeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ImportValidation", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ImportValidation(string PageId, string validationXml) {
            object[] results = this.Invoke("ImportValidation", new object[] {
                        PageId,
                        validationXml});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ImportValidationAsync(string PageId, string validationXml) {
            this.ImportValidationAsync(PageId, validationXml, null);
        }
        
        /// <remarks/>
        public void ImportValidationAsync(string PageId, string validationXml, object userState) {
            if ((this.ImportValidationOperationCompleted == null)) {
                this.ImportValidationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnImportValidationOperationCompleted);
            }
            this.InvokeAsync("ImportValidation", new object[] {
                        PageId,
                        validationXml}, this.ImportValidationOperationCompleted, userState);
        }
        
        private void OnImportValidationOperationCompleted(object arg) {
            if ((this.ImportValidationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ImportValidationCompleted(this, new ImportValidationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#PrintToPdf", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string PrintToPdf(int docId, string bookId, bool data) {
            object[] results = this.Invoke("PrintToPdf", new object[] {
                        docId,
                        bookId,
                        data});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void PrintToPdfAsync(int docId, string bookId, bool data) {
            this.PrintToPdfAsync(docId, bookId, data, null);
        }
        
        /// <remarks/>
        public void PrintToPdfAsync(int docId, string bookId, bool data, object userState) {
            if ((this.PrintToPdfOperationCompleted == null)) {
                this.PrintToPdfOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPrintToPdfOperationCompleted);
            }
            this.InvokeAsync("PrintToPdf", new object[] {
                        docId,
                        bookId,
                        data}, this.PrintToPdfOperationCompleted, userState);
        }
        
        private void OnPrintToPdfOperationCompleted(object arg) {
            if ((this.PrintToPdfCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PrintToPdfCompleted(this, new PrintToPdfCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#SetExtracted", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string SetExtracted(string OsId, bool Value) {
            object[] results = this.Invoke("SetExtracted", new object[] {
                        OsId,
                        Value});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void SetExtractedAsync(string OsId, bool Value) {
            this.SetExtractedAsync(OsId, Value, null);
        }
        
        /// <remarks/>
        public void SetExtractedAsync(string OsId, bool Value, object userState) {
            if ((this.SetExtractedOperationCompleted == null)) {
                this.SetExtractedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetExtractedOperationCompleted);
            }
            this.InvokeAsync("SetExtracted", new object[] {
                        OsId,
                        Value}, this.SetExtractedOperationCompleted, userState);
        }
        
        private void OnSetExtractedOperationCompleted(object arg) {
            if ((this.SetExtractedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SetExtractedCompleted(this, new SetExtractedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ExtractPageBackground", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ExtractPageBackground(int docId, int pagePosition) {
            object[] results = this.Invoke("ExtractPageBackground", new object[] {
                        docId,
                        pagePosition});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ExtractPageBackgroundAsync(int docId, int pagePosition) {
            this.ExtractPageBackgroundAsync(docId, pagePosition, null);
        }
        
        /// <remarks/>
        public void ExtractPageBackgroundAsync(int docId, int pagePosition, object userState) {
            if ((this.ExtractPageBackgroundOperationCompleted == null)) {
                this.ExtractPageBackgroundOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExtractPageBackgroundOperationCompleted);
            }
            this.InvokeAsync("ExtractPageBackground", new object[] {
                        docId,
                        pagePosition}, this.ExtractPageBackgroundOperationCompleted, userState);
        }
        
        private void OnExtractPageBackgroundOperationCompleted(object arg) {
            if ((this.ExtractPageBackgroundCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ExtractPageBackgroundCompleted(this, new ExtractPageBackgroundCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ExtractPageStrokes", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ExtractPageStrokes(string OSId) {
            object[] results = this.Invoke("ExtractPageStrokes", new object[] {
                        OSId});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ExtractPageStrokesAsync(string OSId) {
            this.ExtractPageStrokesAsync(OSId, null);
        }
        
        /// <remarks/>
        public void ExtractPageStrokesAsync(string OSId, object userState) {
            if ((this.ExtractPageStrokesOperationCompleted == null)) {
                this.ExtractPageStrokesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExtractPageStrokesOperationCompleted);
            }
            this.InvokeAsync("ExtractPageStrokes", new object[] {
                        OSId}, this.ExtractPageStrokesOperationCompleted, userState);
        }
        
        private void OnExtractPageStrokesOperationCompleted(object arg) {
            if ((this.ExtractPageStrokesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ExtractPageStrokesCompleted(this, new ExtractPageStrokesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#DeletePage", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string DeletePage(string OSId) {
            object[] results = this.Invoke("DeletePage", new object[] {
                        OSId});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void DeletePageAsync(string OSId) {
            this.DeletePageAsync(OSId, null);
        }
        
        /// <remarks/>
        public void DeletePageAsync(string OSId, object userState) {
            if ((this.DeletePageOperationCompleted == null)) {
                this.DeletePageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeletePageOperationCompleted);
            }
            this.InvokeAsync("DeletePage", new object[] {
                        OSId}, this.DeletePageOperationCompleted, userState);
        }
        
        private void OnDeletePageOperationCompleted(object arg) {
            if ((this.DeletePageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeletePageCompleted(this, new DeletePageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#TreatPage", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string TreatPage(string listOfOsId) {
            object[] results = this.Invoke("TreatPage", new object[] {
                        listOfOsId});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void TreatPageAsync(string listOfOsId) {
            this.TreatPageAsync(listOfOsId, null);
        }
        
        /// <remarks/>
        public void TreatPageAsync(string listOfOsId, object userState) {
            if ((this.TreatPageOperationCompleted == null)) {
                this.TreatPageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTreatPageOperationCompleted);
            }
            this.InvokeAsync("TreatPage", new object[] {
                        listOfOsId}, this.TreatPageOperationCompleted, userState);
        }
        
        private void OnTreatPageOperationCompleted(object arg) {
            if ((this.TreatPageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TreatPageCompleted(this, new TreatPageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#GetDefinitionFile", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetDefinitionFile(int docId) {
            object[] results = this.Invoke("GetDefinitionFile", new object[] {
                        docId});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetDefinitionFileAsync(int docId) {
            this.GetDefinitionFileAsync(docId, null);
        }
        
        /// <remarks/>
        public void GetDefinitionFileAsync(int docId, object userState) {
            if ((this.GetDefinitionFileOperationCompleted == null)) {
                this.GetDefinitionFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDefinitionFileOperationCompleted);
            }
            this.InvokeAsync("GetDefinitionFile", new object[] {
                        docId}, this.GetDefinitionFileOperationCompleted, userState);
        }
        
        private void OnGetDefinitionFileOperationCompleted(object arg) {
            if ((this.GetDefinitionFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDefinitionFileCompleted(this, new GetDefinitionFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#DeleteForm", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string DeleteForm(int docId) {
            object[] results = this.Invoke("DeleteForm", new object[] {
                        docId});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void DeleteFormAsync(int docId) {
            this.DeleteFormAsync(docId, null);
        }
        
        /// <remarks/>
        public void DeleteFormAsync(int docId, object userState) {
            if ((this.DeleteFormOperationCompleted == null)) {
                this.DeleteFormOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteFormOperationCompleted);
            }
            this.InvokeAsync("DeleteForm", new object[] {
                        docId}, this.DeleteFormOperationCompleted, userState);
        }
        
        private void OnDeleteFormOperationCompleted(object arg) {
            if ((this.DeleteFormCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteFormCompleted(this, new DeleteFormCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#GetPageLocation", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetPageLocation(string OSId) {
            object[] results = this.Invoke("GetPageLocation", new object[] {
                        OSId});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetPageLocationAsync(string OSId) {
            this.GetPageLocationAsync(OSId, null);
        }
        
        /// <remarks/>
        public void GetPageLocationAsync(string OSId, object userState) {
            if ((this.GetPageLocationOperationCompleted == null)) {
                this.GetPageLocationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetPageLocationOperationCompleted);
            }
            this.InvokeAsync("GetPageLocation", new object[] {
                        OSId}, this.GetPageLocationOperationCompleted, userState);
        }
        
        private void OnGetPageLocationOperationCompleted(object arg) {
            if ((this.GetPageLocationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetPageLocationCompleted(this, new GetPageLocationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#GetDocumentName", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetDocumentName(int docId) {
            object[] results = this.Invoke("GetDocumentName", new object[] {
                        docId});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetDocumentNameAsync(int docId) {
            this.GetDocumentNameAsync(docId, null);
        }
        
        /// <remarks/>
        public void GetDocumentNameAsync(int docId, object userState) {
            if ((this.GetDocumentNameOperationCompleted == null)) {
                this.GetDocumentNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDocumentNameOperationCompleted);
            }
            this.InvokeAsync("GetDocumentName", new object[] {
                        docId}, this.GetDocumentNameOperationCompleted, userState);
        }
        
        private void OnGetDocumentNameOperationCompleted(object arg) {
            if ((this.GetDocumentNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDocumentNameCompleted(this, new GetDocumentNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#GetXmlApi", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetXmlApi(int docId) {
            object[] results = this.Invoke("GetXmlApi", new object[] {
                        docId});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetXmlApiAsync(int docId) {
            this.GetXmlApiAsync(docId, null);
        }
        
        /// <remarks/>
        public void GetXmlApiAsync(int docId, object userState) {
            if ((this.GetXmlApiOperationCompleted == null)) {
                this.GetXmlApiOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetXmlApiOperationCompleted);
            }
            this.InvokeAsync("GetXmlApi", new object[] {
                        docId}, this.GetXmlApiOperationCompleted, userState);
        }
        
        private void OnGetXmlApiOperationCompleted(object arg) {
            if ((this.GetXmlApiCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetXmlApiCompleted(this, new GetXmlApiCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ListAllDocuments", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ListAllDocuments() {
            object[] results = this.Invoke("ListAllDocuments", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ListAllDocumentsAsync() {
            this.ListAllDocumentsAsync(null);
        }
        
        /// <remarks/>
        public void ListAllDocumentsAsync(object userState) {
            if ((this.ListAllDocumentsOperationCompleted == null)) {
                this.ListAllDocumentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListAllDocumentsOperationCompleted);
            }
            this.InvokeAsync("ListAllDocuments", new object[0], this.ListAllDocumentsOperationCompleted, userState);
        }
        
        private void OnListAllDocumentsOperationCompleted(object arg) {
            if ((this.ListAllDocumentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListAllDocumentsCompleted(this, new ListAllDocumentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ListProfiles", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ListProfiles() {
            object[] results = this.Invoke("ListProfiles", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ListProfilesAsync() {
            this.ListProfilesAsync(null);
        }
        
        /// <remarks/>
        public void ListProfilesAsync(object userState) {
            if ((this.ListProfilesOperationCompleted == null)) {
                this.ListProfilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListProfilesOperationCompleted);
            }
            this.InvokeAsync("ListProfiles", new object[0], this.ListProfilesOperationCompleted, userState);
        }
        
        private void OnListProfilesOperationCompleted(object arg) {
            if ((this.ListProfilesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListProfilesCompleted(this, new ListProfilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ListUsers", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ListUsers() {
            object[] results = this.Invoke("ListUsers", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ListUsersAsync() {
            this.ListUsersAsync(null);
        }
        
        /// <remarks/>
        public void ListUsersAsync(object userState) {
            if ((this.ListUsersOperationCompleted == null)) {
                this.ListUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListUsersOperationCompleted);
            }
            this.InvokeAsync("ListUsers", new object[0], this.ListUsersOperationCompleted, userState);
        }
        
        private void OnListUsersOperationCompleted(object arg) {
            if ((this.ListUsersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListUsersCompleted(this, new ListUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#CreateProfile", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string CreateProfile(string profileName) {
            object[] results = this.Invoke("CreateProfile", new object[] {
                        profileName});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CreateProfileAsync(string profileName) {
            this.CreateProfileAsync(profileName, null);
        }
        
        /// <remarks/>
        public void CreateProfileAsync(string profileName, object userState) {
            if ((this.CreateProfileOperationCompleted == null)) {
                this.CreateProfileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateProfileOperationCompleted);
            }
            this.InvokeAsync("CreateProfile", new object[] {
                        profileName}, this.CreateProfileOperationCompleted, userState);
        }
        
        private void OnCreateProfileOperationCompleted(object arg) {
            if ((this.CreateProfileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CreateProfileCompleted(this, new CreateProfileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#UpdateProfile", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string UpdateProfile(int profileId, string newProfileName) {
            object[] results = this.Invoke("UpdateProfile", new object[] {
                        profileId,
                        newProfileName});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void UpdateProfileAsync(int profileId, string newProfileName) {
            this.UpdateProfileAsync(profileId, newProfileName, null);
        }
        
        /// <remarks/>
        public void UpdateProfileAsync(int profileId, string newProfileName, object userState) {
            if ((this.UpdateProfileOperationCompleted == null)) {
                this.UpdateProfileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateProfileOperationCompleted);
            }
            this.InvokeAsync("UpdateProfile", new object[] {
                        profileId,
                        newProfileName}, this.UpdateProfileOperationCompleted, userState);
        }
        
        private void OnUpdateProfileOperationCompleted(object arg) {
            if ((this.UpdateProfileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateProfileCompleted(this, new UpdateProfileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#UpdateProfileDocuments", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string UpdateProfileDocuments(int profileId, string commaSeparatedDocIds) {
            object[] results = this.Invoke("UpdateProfileDocuments", new object[] {
                        profileId,
                        commaSeparatedDocIds});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void UpdateProfileDocumentsAsync(int profileId, string commaSeparatedDocIds) {
            this.UpdateProfileDocumentsAsync(profileId, commaSeparatedDocIds, null);
        }
        
        /// <remarks/>
        public void UpdateProfileDocumentsAsync(int profileId, string commaSeparatedDocIds, object userState) {
            if ((this.UpdateProfileDocumentsOperationCompleted == null)) {
                this.UpdateProfileDocumentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateProfileDocumentsOperationCompleted);
            }
            this.InvokeAsync("UpdateProfileDocuments", new object[] {
                        profileId,
                        commaSeparatedDocIds}, this.UpdateProfileDocumentsOperationCompleted, userState);
        }
        
        private void OnUpdateProfileDocumentsOperationCompleted(object arg) {
            if ((this.UpdateProfileDocumentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateProfileDocumentsCompleted(this, new UpdateProfileDocumentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#DeleteProfile", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string DeleteProfile(int profileId) {
            object[] results = this.Invoke("DeleteProfile", new object[] {
                        profileId});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void DeleteProfileAsync(int profileId) {
            this.DeleteProfileAsync(profileId, null);
        }
        
        /// <remarks/>
        public void DeleteProfileAsync(int profileId, object userState) {
            if ((this.DeleteProfileOperationCompleted == null)) {
                this.DeleteProfileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteProfileOperationCompleted);
            }
            this.InvokeAsync("DeleteProfile", new object[] {
                        profileId}, this.DeleteProfileOperationCompleted, userState);
        }
        
        private void OnDeleteProfileOperationCompleted(object arg) {
            if ((this.DeleteProfileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteProfileCompleted(this, new DeleteProfileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#CreateUser", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string CreateUser(string userName, string userPassword, int userProfile) {
            object[] results = this.Invoke("CreateUser", new object[] {
                        userName,
                        userPassword,
                        userProfile});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CreateUserAsync(string userName, string userPassword, int userProfile) {
            this.CreateUserAsync(userName, userPassword, userProfile, null);
        }
        
        /// <remarks/>
        public void CreateUserAsync(string userName, string userPassword, int userProfile, object userState) {
            if ((this.CreateUserOperationCompleted == null)) {
                this.CreateUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateUserOperationCompleted);
            }
            this.InvokeAsync("CreateUser", new object[] {
                        userName,
                        userPassword,
                        userProfile}, this.CreateUserOperationCompleted, userState);
        }
        
        private void OnCreateUserOperationCompleted(object arg) {
            if ((this.CreateUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CreateUserCompleted(this, new CreateUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#UpdateUser", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string UpdateUser(int userId, string newUserName, string newUserPassword, int newUserProfile) {
            object[] results = this.Invoke("UpdateUser", new object[] {
                        userId,
                        newUserName,
                        newUserPassword,
                        newUserProfile});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void UpdateUserAsync(int userId, string newUserName, string newUserPassword, int newUserProfile) {
            this.UpdateUserAsync(userId, newUserName, newUserPassword, newUserProfile, null);
        }
        
        /// <remarks/>
        public void UpdateUserAsync(int userId, string newUserName, string newUserPassword, int newUserProfile, object userState) {
            if ((this.UpdateUserOperationCompleted == null)) {
                this.UpdateUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateUserOperationCompleted);
            }
            this.InvokeAsync("UpdateUser", new object[] {
                        userId,
                        newUserName,
                        newUserPassword,
                        newUserProfile}, this.UpdateUserOperationCompleted, userState);
        }
        
        private void OnUpdateUserOperationCompleted(object arg) {
            if ((this.UpdateUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateUserCompleted(this, new UpdateUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#UpdateUserPens", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string UpdateUserPens(int userId, string commaSeparatedPenSerialNumber) {
            object[] results = this.Invoke("UpdateUserPens", new object[] {
                        userId,
                        commaSeparatedPenSerialNumber});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void UpdateUserPensAsync(int userId, string commaSeparatedPenSerialNumber) {
            this.UpdateUserPensAsync(userId, commaSeparatedPenSerialNumber, null);
        }
        
        /// <remarks/>
        public void UpdateUserPensAsync(int userId, string commaSeparatedPenSerialNumber, object userState) {
            if ((this.UpdateUserPensOperationCompleted == null)) {
                this.UpdateUserPensOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateUserPensOperationCompleted);
            }
            this.InvokeAsync("UpdateUserPens", new object[] {
                        userId,
                        commaSeparatedPenSerialNumber}, this.UpdateUserPensOperationCompleted, userState);
        }
        
        private void OnUpdateUserPensOperationCompleted(object arg) {
            if ((this.UpdateUserPensCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateUserPensCompleted(this, new UpdateUserPensCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#DeleteUser", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string DeleteUser(int userId) {
            object[] results = this.Invoke("DeleteUser", new object[] {
                        userId});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void DeleteUserAsync(int userId) {
            this.DeleteUserAsync(userId, null);
        }
        
        /// <remarks/>
        public void DeleteUserAsync(int userId, object userState) {
            if ((this.DeleteUserOperationCompleted == null)) {
                this.DeleteUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteUserOperationCompleted);
            }
            this.InvokeAsync("DeleteUser", new object[] {
                        userId}, this.DeleteUserOperationCompleted, userState);
        }
        
        private void OnDeleteUserOperationCompleted(object arg) {
            if ((this.DeleteUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteUserCompleted(this, new DeleteUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#ListResources", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string ListResources() {
            object[] results = this.Invoke("ListResources", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ListResourcesAsync() {
            this.ListResourcesAsync(null);
        }
        
        /// <remarks/>
        public void ListResourcesAsync(object userState) {
            if ((this.ListResourcesOperationCompleted == null)) {
                this.ListResourcesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListResourcesOperationCompleted);
            }
            this.InvokeAsync("ListResources", new object[0], this.ListResourcesOperationCompleted, userState);
        }
        
        private void OnListResourcesOperationCompleted(object arg) {
            if ((this.ListResourcesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListResourcesCompleted(this, new ListResourcesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#CreateResource", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string CreateResource(string name, string content, float resemblanceThreshold, bool grammar, bool multiline) {
            object[] results = this.Invoke("CreateResource", new object[] {
                        name,
                        content,
                        resemblanceThreshold,
                        grammar,
                        multiline});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CreateResourceAsync(string name, string content, float resemblanceThreshold, bool grammar, bool multiline) {
            this.CreateResourceAsync(name, content, resemblanceThreshold, grammar, multiline, null);
        }
        
        /// <remarks/>
        public void CreateResourceAsync(string name, string content, float resemblanceThreshold, bool grammar, bool multiline, object userState) {
            if ((this.CreateResourceOperationCompleted == null)) {
                this.CreateResourceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateResourceOperationCompleted);
            }
            this.InvokeAsync("CreateResource", new object[] {
                        name,
                        content,
                        resemblanceThreshold,
                        grammar,
                        multiline}, this.CreateResourceOperationCompleted, userState);
        }
        
        private void OnCreateResourceOperationCompleted(object arg) {
            if ((this.CreateResourceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CreateResourceCompleted(this, new CreateResourceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#TestResource", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string TestResource(string name, string toFind) {
            object[] results = this.Invoke("TestResource", new object[] {
                        name,
                        toFind});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void TestResourceAsync(string name, string toFind) {
            this.TestResourceAsync(name, toFind, null);
        }
        
        /// <remarks/>
        public void TestResourceAsync(string name, string toFind, object userState) {
            if ((this.TestResourceOperationCompleted == null)) {
                this.TestResourceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTestResourceOperationCompleted);
            }
            this.InvokeAsync("TestResource", new object[] {
                        name,
                        toFind}, this.TestResourceOperationCompleted, userState);
        }
        
        private void OnTestResourceOperationCompleted(object arg) {
            if ((this.TestResourceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TestResourceCompleted(this, new TestResourceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#LoadResource", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string LoadResource(string name) {
            object[] results = this.Invoke("LoadResource", new object[] {
                        name});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void LoadResourceAsync(string name) {
            this.LoadResourceAsync(name, null);
        }
        
        /// <remarks/>
        public void LoadResourceAsync(string name, object userState) {
            if ((this.LoadResourceOperationCompleted == null)) {
                this.LoadResourceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoadResourceOperationCompleted);
            }
            this.InvokeAsync("LoadResource", new object[] {
                        name}, this.LoadResourceOperationCompleted, userState);
        }
        
        private void OnLoadResourceOperationCompleted(object arg) {
            if ((this.LoadResourceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LoadResourceCompleted(this, new LoadResourceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#UpdateResource", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string UpdateResource(string name, string content) {
            object[] results = this.Invoke("UpdateResource", new object[] {
                        name,
                        content});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void UpdateResourceAsync(string name, string content) {
            this.UpdateResourceAsync(name, content, null);
        }
        
        /// <remarks/>
        public void UpdateResourceAsync(string name, string content, object userState) {
            if ((this.UpdateResourceOperationCompleted == null)) {
                this.UpdateResourceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateResourceOperationCompleted);
            }
            this.InvokeAsync("UpdateResource", new object[] {
                        name,
                        content}, this.UpdateResourceOperationCompleted, userState);
        }
        
        private void OnUpdateResourceOperationCompleted(object arg) {
            if ((this.UpdateResourceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateResourceCompleted(this, new UpdateResourceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#CreateRegExList", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string CreateRegExList(string content) {
            object[] results = this.Invoke("CreateRegExList", new object[] {
                        content});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CreateRegExListAsync(string content) {
            this.CreateRegExListAsync(content, null);
        }
        
        /// <remarks/>
        public void CreateRegExListAsync(string content, object userState) {
            if ((this.CreateRegExListOperationCompleted == null)) {
                this.CreateRegExListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateRegExListOperationCompleted);
            }
            this.InvokeAsync("CreateRegExList", new object[] {
                        content}, this.CreateRegExListOperationCompleted, userState);
        }
        
        private void OnCreateRegExListOperationCompleted(object arg) {
            if ((this.CreateRegExListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CreateRegExListCompleted(this, new CreateRegExListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#DeleteResource", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string DeleteResource(string name) {
            object[] results = this.Invoke("DeleteResource", new object[] {
                        name});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void DeleteResourceAsync(string name) {
            this.DeleteResourceAsync(name, null);
        }
        
        /// <remarks/>
        public void DeleteResourceAsync(string name, object userState) {
            if ((this.DeleteResourceOperationCompleted == null)) {
                this.DeleteResourceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteResourceOperationCompleted);
            }
            this.InvokeAsync("DeleteResource", new object[] {
                        name}, this.DeleteResourceOperationCompleted, userState);
        }
        
        private void OnDeleteResourceOperationCompleted(object arg) {
            if ((this.DeleteResourceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteResourceCompleted(this, new DeleteResourceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:FmsWsServiceIntf-IFmsWsService#CountCopyNumbers", RequestNamespace="urn:FmsWsServiceIntf-IFmsWsService", ResponseNamespace="urn:FmsWsServiceIntf-IFmsWsService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string CountCopyNumbers(int docId, string commaSeparatedPenSerialNumber, string commaSeparatedIndexedValue, System.DateTime dateFrom, System.DateTime dateUntil) {
            object[] results = this.Invoke("CountCopyNumbers", new object[] {
                        docId,
                        commaSeparatedPenSerialNumber,
                        commaSeparatedIndexedValue,
                        dateFrom,
                        dateUntil});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CountCopyNumbersAsync(int docId, string commaSeparatedPenSerialNumber, string commaSeparatedIndexedValue, System.DateTime dateFrom, System.DateTime dateUntil) {
            this.CountCopyNumbersAsync(docId, commaSeparatedPenSerialNumber, commaSeparatedIndexedValue, dateFrom, dateUntil, null);
        }
        
        /// <remarks/>
        public void CountCopyNumbersAsync(int docId, string commaSeparatedPenSerialNumber, string commaSeparatedIndexedValue, System.DateTime dateFrom, System.DateTime dateUntil, object userState) {
            if ((this.CountCopyNumbersOperationCompleted == null)) {
                this.CountCopyNumbersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCountCopyNumbersOperationCompleted);
            }
            this.InvokeAsync("CountCopyNumbers", new object[] {
                        docId,
                        commaSeparatedPenSerialNumber,
                        commaSeparatedIndexedValue,
                        dateFrom,
                        dateUntil}, this.CountCopyNumbersOperationCompleted, userState);
        }
        
        private void OnCountCopyNumbersOperationCompleted(object arg) {
            if ((this.CountCopyNumbersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CountCopyNumbersCompleted(this, new CountCopyNumbersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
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
