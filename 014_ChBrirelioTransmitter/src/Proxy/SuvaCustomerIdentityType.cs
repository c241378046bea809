namespace Ch.Brirelio.Transmitter.Proxy {
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public class SuvaCustomerIdentityType {
        
        private string suvaCustomerNumberField;
        
        private string suvaSubNumberField;
        
        private NoteType noteField;
        
        private string institutionIDField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="NMTOKEN")]
        public string SuvaCustomerNumber {
            get {
                return this.suvaCustomerNumberField;
            }
            set {
                this.suvaCustomerNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="NMTOKEN")]
        public string SuvaSubNumber {
            get {
                return this.suvaSubNumberField;
            }
            set {
                this.suvaSubNumberField = value;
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
