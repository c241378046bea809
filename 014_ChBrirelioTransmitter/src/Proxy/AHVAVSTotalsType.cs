namespace Ch.Brirelio.Transmitter.Proxy {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="AHV-AVS-TotalsType", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public class AHVAVSTotalsType {
        
        private decimal totalAHVAVSIncomesField;
        
        private decimal totalAHVAVSOpenField;
        
        private decimal totalALVACIncomesField;
        
        private decimal totalALVZACSIncomesField;
        
        private decimal totalALVACOpenField;
        
        private string institutionIDRefField;
        
        [System.Xml.Serialization.XmlElementAttribute("Total-AHV-AVS-Incomes")]
        public decimal TotalAHVAVSIncomes {
            get {
                return this.totalAHVAVSIncomesField;
            }
            set {
                this.totalAHVAVSIncomesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Total-AHV-AVS-Open")]
        public decimal TotalAHVAVSOpen {
            get {
                return this.totalAHVAVSOpenField;
            }
            set {
                this.totalAHVAVSOpenField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Total-ALV-AC-Incomes")]
        public decimal TotalALVACIncomes {
            get {
                return this.totalALVACIncomesField;
            }
            set {
                this.totalALVACIncomesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Total-ALVZ-ACS-Incomes")]
        public decimal TotalALVZACSIncomes {
            get {
                return this.totalALVZACSIncomesField;
            }
            set {
                this.totalALVZACSIncomesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Total-ALV-AC-Open")]
        public decimal TotalALVACOpen {
            get {
                return this.totalALVACOpenField;
            }
            set {
                this.totalALVACOpenField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string institutionIDRef {
            get {
                return this.institutionIDRefField;
            }
            set {
                this.institutionIDRefField = value;
            }
        }
    }
}
