namespace QuaroLor.Brirelio.Elm.Transmitter.Test {
    using System.Xml.Serialization;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
    public partial class TaxAnnuityType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private TimePeriodType periodField;
        
        private decimal incomeField;
        
        private decimal grossIncomeField;
        
        private decimal netIncomeField;
        
        private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public TimePeriodType Period {
            get {
                return this.periodField;
            }
            set {
                this.periodField = value;
                this.RaisePropertyChanged("Period");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public decimal Income {
            get {
                return this.incomeField;
            }
            set {
                this.incomeField = value;
                this.RaisePropertyChanged("Income");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public decimal GrossIncome {
            get {
                return this.grossIncomeField;
            }
            set {
                this.grossIncomeField = value;
                this.RaisePropertyChanged("GrossIncome");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public decimal NetIncome {
            get {
                return this.netIncomeField;
            }
            set {
                this.netIncomeField = value;
                this.RaisePropertyChanged("NetIncome");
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
