namespace Ch.Brirelio.Transmitter.Proxy {
    using System.Xml.Serialization;
        
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")]
    [System.Xml.Serialization.XmlRootAttribute("RequestContext", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer", IsNullable=false)]
    public class RequestContextType {
        
        private string monitoringIDField;
        
        public string MonitoringID {
            get {
                return this.monitoringIDField;
            }
            set {
                this.monitoringIDField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")]
    [System.Xml.Serialization.XmlRootAttribute("ResponseContext", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer", IsNullable=false)]
    public class ResponseContextType {
        
        private string responseIDField;
        
        public string ResponseID {
            get {
                return this.responseIDField;
            }
            set {
                this.responseIDField = value;
            }
        }
    }
    
    /// <summary>
    /// The domains whose institutions the declaration is for; each present element asks for one.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")]
    [System.Xml.Serialization.XmlRootAttribute("Job", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer", IsNullable=false)]
    public class JobType {
        
        private EmptyType1 aHVAVSField;
        
        private EmptyType1 uVGLAAField;
        
        private EmptyType1 uVGZLAACField;
        
        private EmptyType1 kTGAMCField;
        
        private EmptyType1 bVGLPPField;
        
        private EmptyType1 fAKCAFField;
        
        private EmptyType1 taxField;
        
        private EmptyType1 statisticField;
        
        [System.Xml.Serialization.XmlElementAttribute("AHV-AVS")]
        public EmptyType1 AHVAVS {
            get {
                return this.aHVAVSField;
            }
            set {
                this.aHVAVSField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("UVG-LAA")]
        public EmptyType1 UVGLAA {
            get {
                return this.uVGLAAField;
            }
            set {
                this.uVGLAAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("UVGZ-LAAC")]
        public EmptyType1 UVGZLAAC {
            get {
                return this.uVGZLAACField;
            }
            set {
                this.uVGZLAACField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("KTG-AMC")]
        public EmptyType1 KTGAMC {
            get {
                return this.kTGAMCField;
            }
            set {
                this.kTGAMCField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BVG-LPP")]
        public EmptyType1 BVGLPP {
            get {
                return this.bVGLPPField;
            }
            set {
                this.bVGLPPField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FAK-CAF")]
        public EmptyType1 FAKCAF {
            get {
                return this.fAKCAFField;
            }
            set {
                this.fAKCAFField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Tax")]
        public EmptyType1 Tax {
            get {
                return this.taxField;
            }
            set {
                this.taxField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Statistic")]
        public EmptyType1 Statistic {
            get {
                return this.statisticField;
            }
            set {
                this.statisticField = value;
            }
        }
    }
    
    /// <summary>
    /// The response ID of an earlier declaration that this one replaces.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")]
    [System.Xml.Serialization.XmlRootAttribute("Substitution", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer", IsNullable=false)]
    public class SubstitutionType {
        
        private string responseIDField;
        
        public string ResponseID {
            get {
                return this.responseIDField;
            }
            set {
                this.responseIDField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")]
    public class PlausibilityStateType {
        
        private bool plausibleField;
        
        private NotificationType[] errorField;
        
        public bool Plausible {
            get {
                return this.plausibleField;
            }
            set {
                this.plausibleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Error")]
        public NotificationType[] Error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")]
    public class NotificationType {
        
        private string descriptionField;
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")]
    public enum FaultCodeType {
        
        NOT_accepted,
        
        NOT_plausible,
        
        NOT_valid,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer")]
    public class FaultStateType {
        
        private FaultCodeType codeField;
        
        private NotificationType[] errorField;
        
        public FaultCodeType Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Error")]
        public NotificationType[] Error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationServiceTypes")]
    [System.Xml.Serialization.XmlRootAttribute("SalaryDeclarationFault", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationServiceTypes", IsNullable=false)]
    public class SalaryDeclarationFaultType {
        
        private FaultStateType faultStateField;
        
        public FaultStateType FaultState {
            get {
                return this.faultStateField;
            }
            set {
                this.faultStateField = value;
            }
        }
    }
}
