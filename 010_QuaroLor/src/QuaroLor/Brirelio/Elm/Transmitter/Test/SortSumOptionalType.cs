namespace QuaroLor.Brirelio.Elm.Transmitter.Test {
    using System.Xml.Serialization;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
    public partial class SortSumOptionalType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string textField;
        
        private decimal sumField;
        
        private bool sumFieldSpecified;
        
        private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
                this.RaisePropertyChanged("Text");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public decimal Sum {
            get {
                return this.sumField;
            }
            set {
                this.sumField = value;
                this.RaisePropertyChanged("Sum");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SumSpecified {
            get {
                return this.sumFieldSpecified;
            }
            set {
                this.sumFieldSpecified = value;
                this.RaisePropertyChanged("SumSpecified");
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
