using System.Diagnostics;
using System.Xml.Serialization;
using System;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Brirelio.Elm.Transmitter.Proxy.Sd20130514.SalaryDeclarationContainer;

[System.Diagnostics.DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetResultFromDeclareSalaryResponse", WrapperNamespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", IsWrapped=true)]
public class GetResultFromDeclareSalaryResponse {
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=0)]
    public ResponseContextType ResponseContext;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=1)]
    public SalaryResultType SalaryResult;

    public GetResultFromDeclareSalaryResponse() {
    }

    public GetResultFromDeclareSalaryResponse(ResponseContextType ResponseContext, SalaryResultType SalaryResult) {
        this.ResponseContext = ResponseContext;
        this.SalaryResult = SalaryResult;
    }
}

[System.Diagnostics.DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="SynchronizeContract", WrapperNamespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", IsWrapped=true)]
public class SynchronizeContractRequest {
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=0)]
    public RequestContextType RequestContext;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=1)]
    public JobType Job;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=2)]
    public SubstitutionType Substitution;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=3)]
    public SalaryDeclarationType SalaryDeclaration;

    public SynchronizeContractRequest() {
    }

    public SynchronizeContractRequest(RequestContextType RequestContext, JobType Job, SubstitutionType Substitution, SalaryDeclarationType SalaryDeclaration) {
        this.RequestContext = RequestContext;
        this.Job = Job;
        this.Substitution = Substitution;
        this.SalaryDeclaration = SalaryDeclaration;
    }
}

[System.Diagnostics.DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="SynchronizeContractResponse", WrapperNamespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", IsWrapped=true)]
public class SynchronizeContractResponse {
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=0)]
    public ResponseContextType ResponseContext;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=1)]
    public string JobKey;

    public SynchronizeContractResponse() {
    }

    public SynchronizeContractResponse(ResponseContextType ResponseContext, string JobKey) {
        this.ResponseContext = ResponseContext;
        this.JobKey = JobKey;
    }
}

[System.Diagnostics.DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetStatusFromSynchronizeContract", WrapperNamespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", IsWrapped=true)]
public class GetStatusFromSynchronizeContractRequest {
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=0)]
    public RequestContextType RequestContext;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=1)]
    public string JobKey;

    public GetStatusFromSynchronizeContractRequest() {
    }

    public GetStatusFromSynchronizeContractRequest(RequestContextType RequestContext, string JobKey) {
        this.RequestContext = RequestContext;
        this.JobKey = JobKey;
    }
}

[System.Diagnostics.DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetStatusFromSynchronizeContractResponse", WrapperNamespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", IsWrapped=true)]
public class GetStatusFromSynchronizeContractResponse {
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=0)]
    public ResponseContextType ResponseContext;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=1)]
    public PlausibilityStateType PlausibilityState;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=2)]
    public bool JobFinished;

    public GetStatusFromSynchronizeContractResponse() {
    }

    public GetStatusFromSynchronizeContractResponse(ResponseContextType ResponseContext, PlausibilityStateType PlausibilityState, bool JobFinished) {
        this.ResponseContext = ResponseContext;
        this.PlausibilityState = PlausibilityState;
        this.JobFinished = JobFinished;
    }
}

[System.Diagnostics.DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetResultFromSynchronizeContract", WrapperNamespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", IsWrapped=true)]
public class GetResultFromSynchronizeContractRequest {
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=0)]
    public RequestContextType RequestContext;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=1)]
    public DomainIdentificationType Domain;

    public GetResultFromSynchronizeContractRequest() {
    }

    public GetResultFromSynchronizeContractRequest(RequestContextType RequestContext, DomainIdentificationType Domain) {
        this.RequestContext = RequestContext;
        this.Domain = Domain;
    }
}

[System.Diagnostics.DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetResultFromSynchronizeContractResponse", WrapperNamespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", IsWrapped=true)]
public class GetResultFromSynchronizeContractResponse {
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=0)]
    public ResponseContextType ResponseContext;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", Order=1)]
    public SalaryResultType SalaryResult;

    public GetResultFromSynchronizeContractResponse() {
    }

    public GetResultFromSynchronizeContractResponse(ResponseContextType ResponseContext, SalaryResultType SalaryResult) {
        this.ResponseContext = ResponseContext;
        this.SalaryResult = SalaryResult;
    }
}

[System.Diagnostics.DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="Ping", WrapperNamespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", IsWrapped=true)]
public class PingRequest {
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", Order=0)]
    public System.DateTime SystemDateTime;

    public PingRequest() {
    }

    public PingRequest(System.DateTime SystemDateTime) {
        this.SystemDateTime = SystemDateTime;
    }
}

[System.Diagnostics.DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="PingResponse", WrapperNamespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", IsWrapped=true)]
public class PingResponse {
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", Order=0)]
    public System.DateTime SystemDateTime;

    public PingResponse() {
    }

    public PingResponse(System.DateTime SystemDateTime) {
        this.SystemDateTime = SystemDateTime;
    }
}

[System.Diagnostics.DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="CheckInteroperability", WrapperNamespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", IsWrapped=true)]
public class CheckInteroperabilityRequest {
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", Order=0)]
    public string UmlautString;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", Order=1)]
    public decimal FirstOperand;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", Order=2)]
    public decimal SecondOperand;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", Order=3)]
    public System.DateTime SystemDateTime;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", Order=4)]
    public string MonitoringID;

    public CheckInteroperabilityRequest() {
    }

    public CheckInteroperabilityRequest(string UmlautString, decimal FirstOperand, decimal SecondOperand, System.DateTime SystemDateTime, string MonitoringID) {
        this.UmlautString = UmlautString;
        this.FirstOperand = FirstOperand;
        this.SecondOperand = SecondOperand;
        this.SystemDateTime = SystemDateTime;
        this.MonitoringID = MonitoringID;
    }
}

[System.Diagnostics.DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="CheckInteroperabilityResponse", WrapperNamespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", IsWrapped=true)]
public class CheckInteroperabilityResponse {
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", Order=0)]
    public bool UmlautStringIsCorrect;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", Order=1)]
    public bool FirstOperandIsCorrect;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", Order=2)]
    public string UmlautString;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", Order=3)]
    public decimal AdditionResult;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", Order=4)]
    public decimal SubtractionResult;
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes", Order=5)]
    public System.DateTime SystemDateTime;

    public CheckInteroperabilityResponse() {
    }

    public CheckInteroperabilityResponse(bool UmlautStringIsCorrect, bool FirstOperandIsCorrect, string UmlautString, decimal AdditionResult, decimal SubtractionResult, System.DateTime SystemDateTime) {
        this.UmlautStringIsCorrect = UmlautStringIsCorrect;
        this.FirstOperandIsCorrect = FirstOperandIsCorrect;
        this.UmlautString = UmlautString;
        this.AdditionResult = AdditionResult;
        this.SubtractionResult = SubtractionResult;
        this.SystemDateTime = SystemDateTime;
    }
}

namespace Brirelio.Elm.Transmitter.Proxy.Sd20130514.SalaryDeclarationContainer {
    

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SalaryDeclarationFaultType", Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer")]
    public class SalaryDeclarationFaultType : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private FaultContextType faultContextField;

        private FaultStateType faultStateField;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public FaultContextType FaultContext {
            get {
                return this.faultContextField;
            }
            set {
                if ((ReferenceEquals(this.faultContextField, value) != true)) {
                    this.faultContextField = value;
                    this.RaisePropertyChanged("FaultContext");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public FaultStateType FaultState {
            get {
                return this.faultStateField;
            }
            set {
                if ((ReferenceEquals(this.faultStateField, value) != true)) {
                    this.faultStateField = value;
                    this.RaisePropertyChanged("FaultState");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.Runtime.Serialization.DataContractAttribute(Name="FaultContextType", Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer")]
    public class FaultContextType : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private UserAgentType userAgentField;

        private string institutionNameField;

        private System.DateTime transmissionDateField;

        private string responseIDField;

        private string requestIDField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private EmptyType testCaseField;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public UserAgentType UserAgent {
            get {
                return this.userAgentField;
            }
            set {
                if ((ReferenceEquals(this.userAgentField, value) != true)) {
                    this.userAgentField = value;
                    this.RaisePropertyChanged("UserAgent");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=1)]
        public string InstitutionName {
            get {
                return this.institutionNameField;
            }
            set {
                if ((object.ReferenceEquals(this.institutionNameField, value) != true)) {
                    this.institutionNameField = value;
                    this.RaisePropertyChanged("InstitutionName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public System.DateTime TransmissionDate {
            get {
                return this.transmissionDateField;
            }
            set {
                if ((this.transmissionDateField.Equals(value) != true)) {
                    this.transmissionDateField = value;
                    this.RaisePropertyChanged("TransmissionDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=3)]
        public string ResponseID {
            get {
                return this.responseIDField;
            }
            set {
                if ((object.ReferenceEquals(this.responseIDField, value) != true)) {
                    this.responseIDField = value;
                    this.RaisePropertyChanged("ResponseID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=4)]
        public string RequestID {
            get {
                return this.requestIDField;
            }
            set {
                if ((object.ReferenceEquals(this.requestIDField, value) != true)) {
                    this.requestIDField = value;
                    this.RaisePropertyChanged("RequestID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public EmptyType TestCase {
            get {
                return this.testCaseField;
            }
            set {
                if ((ReferenceEquals(this.testCaseField, value) != true)) {
                    this.testCaseField = value;
                    this.RaisePropertyChanged("TestCase");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.Runtime.Serialization.DataContractAttribute(Name="FaultStateType", Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer")]
    public class FaultStateType : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private string codeField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private NotificationsType errorField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private NotificationsType warningField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private NotificationsType infoField;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public string Code {
            get {
                return this.codeField;
            }
            set {
                if ((object.ReferenceEquals(this.codeField, value) != true)) {
                    this.codeField = value;
                    this.RaisePropertyChanged("Code");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public NotificationsType Error {
            get {
                return this.errorField;
            }
            set {
                if ((ReferenceEquals(this.errorField, value) != true)) {
                    this.errorField = value;
                    this.RaisePropertyChanged("Error");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public NotificationsType Warning {
            get {
                return this.warningField;
            }
            set {
                if ((ReferenceEquals(this.warningField, value) != true)) {
                    this.warningField = value;
                    this.RaisePropertyChanged("Warning");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public NotificationsType Info {
            get {
                return this.infoField;
            }
            set {
                if ((ReferenceEquals(this.infoField, value) != true)) {
                    this.infoField = value;
                    this.RaisePropertyChanged("Info");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.Runtime.Serialization.DataContractAttribute(Name="UserAgentType", Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer")]
    public class UserAgentType : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private string producerField;

        private string nameField;

        private string versionField;

        private string certificateField;

        private decimal eLMSalaryStandardVersionField;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public string Producer {
            get {
                return this.producerField;
            }
            set {
                if ((object.ReferenceEquals(this.producerField, value) != true)) {
                    this.producerField = value;
                    this.RaisePropertyChanged("Producer");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=1)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                if ((object.ReferenceEquals(this.nameField, value) != true)) {
                    this.nameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=2)]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                if ((object.ReferenceEquals(this.versionField, value) != true)) {
                    this.versionField = value;
                    this.RaisePropertyChanged("Version");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=3)]
        public string Certificate {
            get {
                return this.certificateField;
            }
            set {
                if ((object.ReferenceEquals(this.certificateField, value) != true)) {
                    this.certificateField = value;
                    this.RaisePropertyChanged("Certificate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="ELM-SalaryStandardVersion", IsRequired=true, Order=4)]
        public decimal ELMSalaryStandardVersion {
            get {
                return this.eLMSalaryStandardVersionField;
            }
            set {
                if ((this.eLMSalaryStandardVersionField.Equals(value) != true)) {
                    this.eLMSalaryStandardVersionField = value;
                    this.RaisePropertyChanged("ELMSalaryStandardVersion");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.Runtime.Serialization.DataContractAttribute(Name="EmptyType", Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer")]
    public class EmptyType : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name="NotificationsType", Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer", ItemName="Notification")]
    public class NotificationsType : System.Collections.Generic.List<NotificationType> {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NotificationType", Namespace="http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer")]
    public class NotificationType : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private string qualityLevelField;

        private long descriptionCodeField;

        private string descriptionField;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public string QualityLevel {
            get {
                return this.qualityLevelField;
            }
            set {
                if ((object.ReferenceEquals(this.qualityLevelField, value) != true)) {
                    this.qualityLevelField = value;
                    this.RaisePropertyChanged("QualityLevel");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public long DescriptionCode {
            get {
                return this.descriptionCodeField;
            }
            set {
                if ((this.descriptionCodeField.Equals(value) != true)) {
                    this.descriptionCodeField = value;
                    this.RaisePropertyChanged("DescriptionCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=2)]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                if ((object.ReferenceEquals(this.descriptionField, value) != true)) {
                    this.descriptionField = value;
                    this.RaisePropertyChanged("Description");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
