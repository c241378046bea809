namespace Ch.Brirelio.Transmitter.Proxy {
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="FAK-CAF-CustomerIdentificationType", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public class FAKCAFCustomerIdentificationType {
        
        private string fAKCAFBranchNumberField;
        
        private string fAKCAFCustomerNumberField;
        
        private string fAKCAFSubNumberField;
        
        private NoteType noteField;
        
        private string institutionIDField;
        
        [System.Xml.Serialization.XmlElementAttribute("FAK-CAF-BranchNumber")]
        public string FAKCAFBranchNumber {
            get {
                return this.fAKCAFBranchNumberField;
            }
            set {
                this.fAKCAFBranchNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FAK-CAF-CustomerNumber")]
        public string FAKCAFCustomerNumber {
            get {
                return this.fAKCAFCustomerNumberField;
            }
            set {
                this.fAKCAFCustomerNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FAK-CAF-SubNumber", DataType="NMTOKEN")]
        public string FAKCAFSubNumber {
            get {
                return this.fAKCAFSubNumberField;
            }
            set {
                this.fAKCAFSubNumberField = value;
            }
        }
        
        public NoteType Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string institutionID {
            get {
                return this.institutionIDField;
            }
            set {
                this.institutionIDField = value;
            }
        }
    }
}
