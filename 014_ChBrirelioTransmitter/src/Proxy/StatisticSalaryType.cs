namespace Ch.Brirelio.Transmitter.Proxy {
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public class StatisticSalaryType {
        
        private TimePeriodType periodField;
        
        private decimal totalHoursOfWorkField;
        
        private bool totalHoursOfWorkFieldSpecified;
        
        private string totalLessonsOfWorkField;
        
        private decimal grossEarningsField;
        
        private bool grossEarningsFieldSpecified;
        
        private decimal socialContributionsField;
        
        private bool socialContributionsFieldSpecified;
        
        private decimal allowancesField;
        
        private bool allowancesFieldSpecified;
        
        private decimal overtimeField;
        
        private bool overtimeFieldSpecified;
        
        private decimal earnings13thField;
        
        private bool earnings13thFieldSpecified;
        
        private decimal specialPaymentsField;
        
        private bool specialPaymentsFieldSpecified;
        
        private decimal paymentsByThirdField;
        
        private bool paymentsByThirdFieldSpecified;
        
        private decimal laborCostField;
        
        private bool laborCostFieldSpecified;
        
        private decimal extendedBenefitsField;
        
        private bool extendedBenefitsFieldSpecified;
        
        private EducationType educationField;
        
        private SkillType skillField;
        
        private PositionType positionField;
        
        private string activityField;
        
        private WageFormType wageFormField;
        
        public TimePeriodType Period {
            get {
                return this.periodField;
            }
            set {
                this.periodField = value;
            }
        }
        
        public decimal TotalHoursOfWork {
            get {
                return this.totalHoursOfWorkField;
            }
            set {
                this.totalHoursOfWorkField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalHoursOfWorkSpecified {
            get {
                return this.totalHoursOfWorkFieldSpecified;
            }
            set {
                this.totalHoursOfWorkFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string TotalLessonsOfWork {
            get {
                return this.totalLessonsOfWorkField;
            }
            set {
                this.totalLessonsOfWorkField = value;
            }
        }
        
        public decimal GrossEarnings {
            get {
                return this.grossEarningsField;
            }
            set {
                this.grossEarningsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GrossEarningsSpecified {
            get {
                return this.grossEarningsFieldSpecified;
            }
            set {
                this.grossEarningsFieldSpecified = value;
            }
        }
        
        public decimal SocialContributions {
            get {
                return this.socialContributionsField;
            }
            set {
                this.socialContributionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SocialContributionsSpecified {
            get {
                return this.socialContributionsFieldSpecified;
            }
            set {
                this.socialContributionsFieldSpecified = value;
            }
        }
        
        public decimal Allowances {
            get {
                return this.allowancesField;
            }
            set {
                this.allowancesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowancesSpecified {
            get {
                return this.allowancesFieldSpecified;
            }
            set {
                this.allowancesFieldSpecified = value;
            }
        }
        
        public decimal Overtime {
            get {
                return this.overtimeField;
            }
            set {
                this.overtimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OvertimeSpecified {
            get {
                return this.overtimeFieldSpecified;
            }
            set {
                this.overtimeFieldSpecified = value;
            }
        }
        
        public decimal Earnings13th {
            get {
                return this.earnings13thField;
            }
            set {
                this.earnings13thField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Earnings13thSpecified {
            get {
                return this.earnings13thFieldSpecified;
            }
            set {
                this.earnings13thFieldSpecified = value;
            }
        }
        
        public decimal SpecialPayments {
            get {
                return this.specialPaymentsField;
            }
            set {
                this.specialPaymentsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SpecialPaymentsSpecified {
            get {
                return this.specialPaymentsFieldSpecified;
            }
            set {
                this.specialPaymentsFieldSpecified = value;
            }
        }
        
        public decimal PaymentsByThird {
            get {
                return this.paymentsByThirdField;
            }
            set {
                this.paymentsByThirdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PaymentsByThirdSpecified {
            get {
                return this.paymentsByThirdFieldSpecified;
            }
            set {
                this.paymentsByThirdFieldSpecified = value;
            }
        }
        
        public decimal LaborCost {
            get {
                return this.laborCostField;
            }
            set {
                this.laborCostField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LaborCostSpecified {
            get {
                return this.laborCostFieldSpecified;
            }
            set {
                this.laborCostFieldSpecified = value;
            }
        }
        
        public decimal ExtendedBenefits {
            get {
                return this.extendedBenefitsField;
            }
            set {
                this.extendedBenefitsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExtendedBenefitsSpecified {
            get {
                return this.extendedBenefitsFieldSpecified;
            }
            set {
                this.extendedBenefitsFieldSpecified = value;
            }
        }
        
        public EducationType Education {
            get {
                return this.educationField;
            }
            set {
                this.educationField = value;
            }
        }
        
        public SkillType Skill {
            get {
                return this.skillField;
            }
            set {
                this.skillField = value;
            }
        }
        
        public PositionType Position {
            get {
                return this.positionField;
            }
            set {
                this.positionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string Activity {
            get {
                return this.activityField;
            }
            set {
                this.activityField = value;
            }
        }
        
        public WageFormType WageForm {
            get {
                return this.wageFormField;
            }
            set {
                this.wageFormField = value;
            }
        }
    }
}
