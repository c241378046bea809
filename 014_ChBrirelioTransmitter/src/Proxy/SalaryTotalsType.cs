namespace Ch.Brirelio.Transmitter.Proxy {
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public class SalaryTotalsType {
        
        private AHVAVSTotalsType[] aHVAVSTotalsField;
        
        private UVGLAATotalsType[] uVGLAATotalsField;
        
        private UVGZLAACTotalsType[] uVGZLAACTotalsField;
        
        private KTGAMCTotalsType[] kTGAMCTotalsField;
        
        private FAKCAFFLGLFATotalsType fAKCAFFLGLFATotalsField;
        
        [System.Xml.Serialization.XmlElementAttribute("AHV-AVS-Totals")]
        public AHVAVSTotalsType[] AHVAVSTotals {
            get {
                return this.aHVAVSTotalsField;
            }
            set {
                this.aHVAVSTotalsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("UVG-LAA-Totals")]
        public UVGLAATotalsType[] UVGLAATotals {
            get {
                return this.uVGLAATotalsField;
            }
            set {
                this.uVGLAATotalsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("UVGZ-LAAC-Totals")]
        public UVGZLAACTotalsType[] UVGZLAACTotals {
            get {
                return this.uVGZLAACTotalsField;
            }
            set {
                this.uVGZLAACTotalsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("KTG-AMC-Totals")]
        public KTGAMCTotalsType[] KTGAMCTotals {
            get {
                return this.kTGAMCTotalsField;
            }
            set {
                this.kTGAMCTotalsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FAK-CAF-FLG-LFA-Totals")]
        public FAKCAFFLGLFATotalsType FAKCAFFLGLFATotals {
            get {
                return this.fAKCAFFLGLFATotalsField;
            }
            set {
                this.fAKCAFFLGLFATotalsField = value;
            }
        }
    }
}
