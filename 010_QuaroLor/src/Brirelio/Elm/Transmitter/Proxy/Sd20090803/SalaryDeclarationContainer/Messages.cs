namespace Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SalaryDeclarationFaultType", Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer")]
    public class SalaryDeclarationFaultType : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private FaultContextType faultContextField;
        
        private FaultStateType faultStateField;
        
        /// <summary>
        ///Gets or sets the structure containing extra data.
        ///</summary>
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
                if ((object.ReferenceEquals(this.faultContextField, value) != true)) {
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
                if ((object.ReferenceEquals(this.faultStateField, value) != true)) {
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
}

namespace Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SynchronizeContract", WrapperNamespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", IsWrapped=true)]
    public class SynchronizeContractRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=0)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.RequestContextType RequestContext;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=1)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.JobType Job;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=2)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SubstitutionType Substitution;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=3)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SalaryDeclarationType SalaryDeclaration;
        
        public SynchronizeContractRequest() {
        }
        
        public SynchronizeContractRequest(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.RequestContextType RequestContext, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.JobType Job, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SubstitutionType Substitution, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SalaryDeclarationType SalaryDeclaration) {
            this.RequestContext = RequestContext;
            this.Job = Job;
            this.Substitution = Substitution;
            this.SalaryDeclaration = SalaryDeclaration;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SynchronizeContractResponse", WrapperNamespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", IsWrapped=true)]
    public class SynchronizeContractResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=0)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.ResponseContextType ResponseContext;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=1)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.PlausibilityStateType PlausibilityState;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=2)]
        public bool JobFinished;
        
        public SynchronizeContractResponse() {
        }
        
        public SynchronizeContractResponse(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.ResponseContextType ResponseContext, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.PlausibilityStateType PlausibilityState, bool JobFinished) {
            this.ResponseContext = ResponseContext;
            this.PlausibilityState = PlausibilityState;
            this.JobFinished = JobFinished;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SynchronizeContractDeferred", WrapperNamespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", IsWrapped=true)]
    public class SynchronizeContractDeferredRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=0)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.RequestContextType RequestContext;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=1)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.JobType Job;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=2)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SubstitutionType Substitution;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=3)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SalaryDeclarationType SalaryDeclaration;
        
        public SynchronizeContractDeferredRequest() {
        }
        
        public SynchronizeContractDeferredRequest(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.RequestContextType RequestContext, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.JobType Job, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SubstitutionType Substitution, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SalaryDeclarationType SalaryDeclaration) {
            this.RequestContext = RequestContext;
            this.Job = Job;
            this.Substitution = Substitution;
            this.SalaryDeclaration = SalaryDeclaration;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SynchronizeContractDeferredResponse", WrapperNamespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", IsWrapped=true)]
    public class SynchronizeContractDeferredResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=0)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.ResponseContextType ResponseContext;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=1)]
        public string JobKey;
        
        public SynchronizeContractDeferredResponse() {
        }
        
        public SynchronizeContractDeferredResponse(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.ResponseContextType ResponseContext, string JobKey) {
            this.ResponseContext = ResponseContext;
            this.JobKey = JobKey;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetStatusFromSynchronizeContractDeferred", WrapperNamespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", IsWrapped=true)]
    public class GetStatusFromSynchronizeContractDeferredRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=0)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.RequestContextType RequestContext;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=1)]
        public string JobKey;
        
        public GetStatusFromSynchronizeContractDeferredRequest() {
        }
        
        public GetStatusFromSynchronizeContractDeferredRequest(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.RequestContextType RequestContext, string JobKey) {
            this.RequestContext = RequestContext;
            this.JobKey = JobKey;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetStatusFromSynchronizeContractDeferredResponse", WrapperNamespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", IsWrapped=true)]
    public class GetStatusFromSynchronizeContractDeferredResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=0)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.ResponseContextType ResponseContext;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=1)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.PlausibilityStateType PlausibilityState;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=2)]
        public bool JobFinished;
        
        public GetStatusFromSynchronizeContractDeferredResponse() {
        }
        
        public GetStatusFromSynchronizeContractDeferredResponse(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.ResponseContextType ResponseContext, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.PlausibilityStateType PlausibilityState, bool JobFinished) {
            this.ResponseContext = ResponseContext;
            this.PlausibilityState = PlausibilityState;
            this.JobFinished = JobFinished;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetResultFromSynchronizeContract", WrapperNamespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", IsWrapped=true)]
    public class GetResultFromSynchronizeContractRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=0)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.RequestContextType RequestContext;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=1)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.DomainIdentificationType Domain;
        
        public GetResultFromSynchronizeContractRequest() {
        }
        
        public GetResultFromSynchronizeContractRequest(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.RequestContextType RequestContext, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.DomainIdentificationType Domain) {
            this.RequestContext = RequestContext;
            this.Domain = Domain;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetResultFromSynchronizeContractResponse", WrapperNamespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", IsWrapped=true)]
    public class GetResultFromSynchronizeContractResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=0)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.ResponseContextType ResponseContext;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", Order=1)]
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SalaryResultType SalaryResult;
        
        public GetResultFromSynchronizeContractResponse() {
        }
        
        public GetResultFromSynchronizeContractResponse(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.ResponseContextType ResponseContext, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SalaryResultType SalaryResult) {
            this.ResponseContext = ResponseContext;
            this.SalaryResult = SalaryResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="Ping", WrapperNamespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", IsWrapped=true)]
    public class PingRequest {
        
        public PingRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="PingResponse", WrapperNamespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", IsWrapped=true)]
    public class PingResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", Order=0)]
        public System.DateTime SystemDateTime;
        
        public PingResponse() {
        }
        
        public PingResponse(System.DateTime SystemDateTime) {
            this.SystemDateTime = SystemDateTime;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CheckInteroperability", WrapperNamespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", IsWrapped=true)]
    public class CheckInteroperabilityRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", Order=0)]
        public string UmlautString;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", Order=1)]
        public decimal FirstOperand;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", Order=2)]
        public decimal SecondOperand;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", Order=3)]
        public System.DateTime SystemDateTime;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", Order=4)]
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
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CheckInteroperabilityResponse", WrapperNamespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", IsWrapped=true)]
    public class CheckInteroperabilityResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", Order=0)]
        public bool UmlautStringIsCorrect;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", Order=1)]
        public bool FirstOperandIsCorrect;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", Order=2)]
        public string UmlautString;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", Order=3)]
        public decimal AdditionResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", Order=4)]
        public decimal SubtractionResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes", Order=5)]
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
}

namespace Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class SalaryDeclarationPortClient : System.ServiceModel.ClientBase<SalaryDeclarationPort>, SalaryDeclarationPort {
        
        public SalaryDeclarationPortClient() {
        }
        
        public SalaryDeclarationPortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public SalaryDeclarationPortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SalaryDeclarationPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SalaryDeclarationPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.DeclareSalaryResponse Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort.DeclareSalary(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.DeclareSalaryRequest request) {
            return base.Channel.DeclareSalary(request);
        }
        
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.ResponseContextType DeclareSalary(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.RequestContextType RequestContext, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.JobType Job, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SubstitutionType Substitution, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SalaryDeclarationType SalaryDeclaration, out Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.PlausibilityStateType PlausibilityState, out bool JobFinished) {
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.DeclareSalaryRequest inValue = new Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.DeclareSalaryRequest();
            inValue.RequestContext = RequestContext;
            inValue.Job = Job;
            inValue.Substitution = Substitution;
            inValue.SalaryDeclaration = SalaryDeclaration;
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.DeclareSalaryResponse retVal = ((Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort)(this)).DeclareSalary(inValue);
            PlausibilityState = retVal.PlausibilityState;
            JobFinished = retVal.JobFinished;
            return retVal.ResponseContext;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.DeclareSalaryDeferredResponse Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort.DeclareSalaryDeferred(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.DeclareSalaryDeferredRequest request) {
            return base.Channel.DeclareSalaryDeferred(request);
        }
        
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.ResponseContextType DeclareSalaryDeferred(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.RequestContextType RequestContext, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.JobType Job, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SubstitutionType Substitution, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SalaryDeclarationType SalaryDeclaration, out string JobKey) {
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.DeclareSalaryDeferredRequest inValue = new Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.DeclareSalaryDeferredRequest();
            inValue.RequestContext = RequestContext;
            inValue.Job = Job;
            inValue.Substitution = Substitution;
            inValue.SalaryDeclaration = SalaryDeclaration;
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.DeclareSalaryDeferredResponse retVal = ((Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort)(this)).DeclareSalaryDeferred(inValue);
            JobKey = retVal.JobKey;
            return retVal.ResponseContext;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetStatusFromDeclareSalaryDeferredResponse Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort.GetStatusFromDeclareSalaryDeferred(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetStatusFromDeclareSalaryDeferredRequest request) {
            return base.Channel.GetStatusFromDeclareSalaryDeferred(request);
        }
        
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.ResponseContextType GetStatusFromDeclareSalaryDeferred(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.RequestContextType RequestContext, string JobKey, out Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.PlausibilityStateType PlausibilityState, out bool JobFinished) {
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetStatusFromDeclareSalaryDeferredRequest inValue = new Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetStatusFromDeclareSalaryDeferredRequest();
            inValue.RequestContext = RequestContext;
            inValue.JobKey = JobKey;
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetStatusFromDeclareSalaryDeferredResponse retVal = ((Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort)(this)).GetStatusFromDeclareSalaryDeferred(inValue);
            PlausibilityState = retVal.PlausibilityState;
            JobFinished = retVal.JobFinished;
            return retVal.ResponseContext;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetContributionsFromDeclareSalaryResponse Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort.GetContributionsFromDeclareSalary(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetContributionsFromDeclareSalaryRequest request) {
            return base.Channel.GetContributionsFromDeclareSalary(request);
        }
        
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.ResponseContextType GetContributionsFromDeclareSalary(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.RequestContextType RequestContext, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.DomainIdentificationType Domain, out Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SalaryResultType SalaryResult) {
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetContributionsFromDeclareSalaryRequest inValue = new Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetContributionsFromDeclareSalaryRequest();
            inValue.RequestContext = RequestContext;
            inValue.Domain = Domain;
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetContributionsFromDeclareSalaryResponse retVal = ((Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort)(this)).GetContributionsFromDeclareSalary(inValue);
            SalaryResult = retVal.SalaryResult;
            return retVal.ResponseContext;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SynchronizeContractResponse Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort.SynchronizeContract(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SynchronizeContractRequest request) {
            return base.Channel.SynchronizeContract(request);
        }
        
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.ResponseContextType SynchronizeContract(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.RequestContextType RequestContext, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.JobType Job, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SubstitutionType Substitution, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SalaryDeclarationType SalaryDeclaration, out Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.PlausibilityStateType PlausibilityState, out bool JobFinished) {
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SynchronizeContractRequest inValue = new Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SynchronizeContractRequest();
            inValue.RequestContext = RequestContext;
            inValue.Job = Job;
            inValue.Substitution = Substitution;
            inValue.SalaryDeclaration = SalaryDeclaration;
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SynchronizeContractResponse retVal = ((Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort)(this)).SynchronizeContract(inValue);
            PlausibilityState = retVal.PlausibilityState;
            JobFinished = retVal.JobFinished;
            return retVal.ResponseContext;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SynchronizeContractDeferredResponse Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort.SynchronizeContractDeferred(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SynchronizeContractDeferredRequest request) {
            return base.Channel.SynchronizeContractDeferred(request);
        }
        
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.ResponseContextType SynchronizeContractDeferred(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.RequestContextType RequestContext, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.JobType Job, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SubstitutionType Substitution, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SalaryDeclarationType SalaryDeclaration, out string JobKey) {
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SynchronizeContractDeferredRequest inValue = new Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SynchronizeContractDeferredRequest();
            inValue.RequestContext = RequestContext;
            inValue.Job = Job;
            inValue.Substitution = Substitution;
            inValue.SalaryDeclaration = SalaryDeclaration;
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SynchronizeContractDeferredResponse retVal = ((Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort)(this)).SynchronizeContractDeferred(inValue);
            JobKey = retVal.JobKey;
            return retVal.ResponseContext;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetStatusFromSynchronizeContractDeferredResponse Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort.GetStatusFromSynchronizeContractDeferred(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetStatusFromSynchronizeContractDeferredRequest request) {
            return base.Channel.GetStatusFromSynchronizeContractDeferred(request);
        }
        
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.ResponseContextType GetStatusFromSynchronizeContractDeferred(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.RequestContextType RequestContext, string JobKey, out Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.PlausibilityStateType PlausibilityState, out bool JobFinished) {
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetStatusFromSynchronizeContractDeferredRequest inValue = new Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetStatusFromSynchronizeContractDeferredRequest();
            inValue.RequestContext = RequestContext;
            inValue.JobKey = JobKey;
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetStatusFromSynchronizeContractDeferredResponse retVal = ((Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort)(this)).GetStatusFromSynchronizeContractDeferred(inValue);
            PlausibilityState = retVal.PlausibilityState;
            JobFinished = retVal.JobFinished;
            return retVal.ResponseContext;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetResultFromSynchronizeContractResponse Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort.GetResultFromSynchronizeContract(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetResultFromSynchronizeContractRequest request) {
            return base.Channel.GetResultFromSynchronizeContract(request);
        }
        
        public Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.ResponseContextType GetResultFromSynchronizeContract(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.RequestContextType RequestContext, Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.DomainIdentificationType Domain, out Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer.SalaryResultType SalaryResult) {
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetResultFromSynchronizeContractRequest inValue = new Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetResultFromSynchronizeContractRequest();
            inValue.RequestContext = RequestContext;
            inValue.Domain = Domain;
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.GetResultFromSynchronizeContractResponse retVal = ((Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort)(this)).GetResultFromSynchronizeContract(inValue);
            SalaryResult = retVal.SalaryResult;
            return retVal.ResponseContext;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.PingResponse Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort.Ping(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.PingRequest request) {
            return base.Channel.Ping(request);
        }
        
        public System.DateTime Ping() {
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.PingRequest inValue = new Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.PingRequest();
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.PingResponse retVal = ((Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort)(this)).Ping(inValue);
            return retVal.SystemDateTime;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.CheckInteroperabilityResponse Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort.CheckInteroperability(Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.CheckInteroperabilityRequest request) {
            return base.Channel.CheckInteroperability(request);
        }
        
        public bool CheckInteroperability(ref string UmlautString, decimal FirstOperand, decimal SecondOperand, ref System.DateTime SystemDateTime, string MonitoringID, out bool FirstOperandIsCorrect, out decimal AdditionResult, out decimal SubtractionResult) {
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.CheckInteroperabilityRequest inValue = new Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.CheckInteroperabilityRequest();
            inValue.UmlautString = UmlautString;
            inValue.FirstOperand = FirstOperand;
            inValue.SecondOperand = SecondOperand;
            inValue.SystemDateTime = SystemDateTime;
            inValue.MonitoringID = MonitoringID;
            Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.CheckInteroperabilityResponse retVal = ((Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes.SalaryDeclarationPort)(this)).CheckInteroperability(inValue);
            FirstOperandIsCorrect = retVal.FirstOperandIsCorrect;
            UmlautString = retVal.UmlautString;
            AdditionResult = retVal.AdditionResult;
            SubtractionResult = retVal.SubtractionResult;
            SystemDateTime = retVal.SystemDateTime;
            return retVal.UmlautStringIsCorrect;
        }
    }
}
