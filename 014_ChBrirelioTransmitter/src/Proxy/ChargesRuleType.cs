namespace Ch.Brirelio.Transmitter.Proxy {
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public class ChargesRuleType {
        
        private object itemField;
        
        [System.Xml.Serialization.XmlElementAttribute("WithRegulation", typeof(GrantType))]
        [System.Xml.Serialization.XmlElementAttribute("Guidance", typeof(EmptyType1))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
}
