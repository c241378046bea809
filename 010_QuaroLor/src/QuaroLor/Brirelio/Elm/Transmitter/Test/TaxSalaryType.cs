namespace QuaroLor.Brirelio.Elm.Transmitter.Test {
    using System.Xml.Serialization;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
    public partial class TaxSalaryType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private TimePeriodType periodField;
        
        private EmptyType1 freeTransportField;
        
        private EmptyType1 canteenLunchCheckField;
        
        private decimal incomeField;
        
        private bool incomeFieldSpecified;
        
        private FringeBenefitsType fringeBenefitsField;
        
        private SortSumType sporadicBenefitsField;
        
        private SortSumType capitalPaymentField;
        
        private decimal ownershipRightField;
        
        private bool ownershipRightFieldSpecified;
        
        private decimal boardOfDirectorsRemunerationField;
        
        private bool boardOfDirectorsRemunerationFieldSpecified;
        
        private SortSumType otherBenefitsField;
        
        private decimal grossIncomeField;
        
        private decimal aHVALVNBUVAVSACAANPContributionField;
        
        private bool aHVALVNBUVAVSACAANPContributionFieldSpecified;
        
        private TaxBVGLPPContributionType bVGLPPContributionField;
        
        private decimal netIncomeField;
        
        private decimal deductionAtSourceField;
        
        private bool deductionAtSourceFieldSpecified;
        
        private ChargesRuleType chargesRuleField;
        
        private ChargesType chargesField;
        
        private string otherFringeBenefitsField;
        
        private StandardRemarkType standardRemarkField;
        
        private string remarkField;
        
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
        public EmptyType1 FreeTransport {
            get {
                return this.freeTransportField;
            }
            set {
                this.freeTransportField = value;
                this.RaisePropertyChanged("FreeTransport");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public EmptyType1 CanteenLunchCheck {
            get {
                return this.canteenLunchCheckField;
            }
            set {
                this.canteenLunchCheckField = value;
                this.RaisePropertyChanged("CanteenLunchCheck");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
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
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IncomeSpecified {
            get {
                return this.incomeFieldSpecified;
            }
            set {
                this.incomeFieldSpecified = value;
                this.RaisePropertyChanged("IncomeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public FringeBenefitsType FringeBenefits {
            get {
                return this.fringeBenefitsField;
            }
            set {
                this.fringeBenefitsField = value;
                this.RaisePropertyChanged("FringeBenefits");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public SortSumType SporadicBenefits {
            get {
                return this.sporadicBenefitsField;
            }
            set {
                this.sporadicBenefitsField = value;
                this.RaisePropertyChanged("SporadicBenefits");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public SortSumType CapitalPayment {
            get {
                return this.capitalPaymentField;
            }
            set {
                this.capitalPaymentField = value;
                this.RaisePropertyChanged("CapitalPayment");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public decimal OwnershipRight {
            get {
                return this.ownershipRightField;
            }
            set {
                this.ownershipRightField = value;
                this.RaisePropertyChanged("OwnershipRight");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OwnershipRightSpecified {
            get {
                return this.ownershipRightFieldSpecified;
            }
            set {
                this.ownershipRightFieldSpecified = value;
                this.RaisePropertyChanged("OwnershipRightSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public decimal BoardOfDirectorsRemuneration {
            get {
                return this.boardOfDirectorsRemunerationField;
            }
            set {
                this.boardOfDirectorsRemunerationField = value;
                this.RaisePropertyChanged("BoardOfDirectorsRemuneration");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BoardOfDirectorsRemunerationSpecified {
            get {
                return this.boardOfDirectorsRemunerationFieldSpecified;
            }
            set {
                this.boardOfDirectorsRemunerationFieldSpecified = value;
                this.RaisePropertyChanged("BoardOfDirectorsRemunerationSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public SortSumType OtherBenefits {
            get {
                return this.otherBenefitsField;
            }
            set {
                this.otherBenefitsField = value;
                this.RaisePropertyChanged("OtherBenefits");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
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
        [System.Xml.Serialization.XmlElementAttribute("AHV-ALV-NBUV-AVS-AC-AANP-Contribution", Order=11)]
        public decimal AHVALVNBUVAVSACAANPContribution {
            get {
                return this.aHVALVNBUVAVSACAANPContributionField;
            }
            set {
                this.aHVALVNBUVAVSACAANPContributionField = value;
                this.RaisePropertyChanged("AHVALVNBUVAVSACAANPContribution");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AHVALVNBUVAVSACAANPContributionSpecified {
            get {
                return this.aHVALVNBUVAVSACAANPContributionFieldSpecified;
            }
            set {
                this.aHVALVNBUVAVSACAANPContributionFieldSpecified = value;
                this.RaisePropertyChanged("AHVALVNBUVAVSACAANPContributionSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BVG-LPP-Contribution", Order=12)]
        public TaxBVGLPPContributionType BVGLPPContribution {
            get {
                return this.bVGLPPContributionField;
            }
            set {
                this.bVGLPPContributionField = value;
                this.RaisePropertyChanged("BVGLPPContribution");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public decimal NetIncome {
            get {
                return this.netIncomeField;
            }
            set {
                this.netIncomeField = value;
                this.RaisePropertyChanged("NetIncome");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public decimal DeductionAtSource {
            get {
                return this.deductionAtSourceField;
            }
            set {
                this.deductionAtSourceField = value;
                this.RaisePropertyChanged("DeductionAtSource");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DeductionAtSourceSpecified {
            get {
                return this.deductionAtSourceFieldSpecified;
            }
            set {
                this.deductionAtSourceFieldSpecified = value;
                this.RaisePropertyChanged("DeductionAtSourceSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=15)]
        public ChargesRuleType ChargesRule {
            get {
                return this.chargesRuleField;
            }
            set {
                this.chargesRuleField = value;
                this.RaisePropertyChanged("ChargesRule");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public ChargesType Charges {
            get {
                return this.chargesField;
            }
            set {
                this.chargesField = value;
                this.RaisePropertyChanged("Charges");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=17)]
        public string OtherFringeBenefits {
            get {
                return this.otherFringeBenefitsField;
            }
            set {
                this.otherFringeBenefitsField = value;
                this.RaisePropertyChanged("OtherFringeBenefits");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=18)]
        public StandardRemarkType StandardRemark {
            get {
                return this.standardRemarkField;
            }
            set {
                this.standardRemarkField = value;
                this.RaisePropertyChanged("StandardRemark");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=19)]
        public string Remark {
            get {
                return this.remarkField;
            }
            set {
                this.remarkField = value;
                this.RaisePropertyChanged("Remark");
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
