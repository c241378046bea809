namespace QuaroLor.Brirelio.Elm.Transmitter.Test {
    using System.Xml.Serialization;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
    public partial class ChargesType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private EffectiveType effectiveField;
        
        private LumpSumType lumpSumField;
        
        private decimal educationField;
        
        private bool educationFieldSpecified;
        
        private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public EffectiveType Effective {
            get {
                return this.effectiveField;
            }
            set {
                this.effectiveField = value;
                this.RaisePropertyChanged("Effective");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public LumpSumType LumpSum {
            get {
                return this.lumpSumField;
            }
            set {
                this.lumpSumField = value;
                this.RaisePropertyChanged("LumpSum");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public decimal Education {
            get {
                return this.educationField;
            }
            set {
                this.educationField = value;
                this.RaisePropertyChanged("Education");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EducationSpecified {
            get {
                return this.educationFieldSpecified;
            }
            set {
                this.educationFieldSpecified = value;
                this.RaisePropertyChanged("EducationSpecified");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler handler = this.propertyChanged;
                System.ComponentModel.PropertyChangedEventHandler eventHandler;
                do {
                    eventHandler = handler;
                    System.ComponentModel.PropertyChangedEventHandler handler2 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(eventHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, handler2, eventHandler);
                }
                while ((object)handler != (object)eventHandler);
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler handler = this.propertyChanged;
                System.ComponentModel.PropertyChangedEventHandler eventHandler;
                do {
                    eventHandler = handler;
                    System.ComponentModel.PropertyChangedEventHandler handler2 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(eventHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, handler2, eventHandler);
                }
                while ((object)handler != (object)eventHandler);
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
