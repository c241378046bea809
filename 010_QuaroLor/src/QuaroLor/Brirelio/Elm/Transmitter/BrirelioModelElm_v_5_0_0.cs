namespace QuaroLor.Brirelio.Elm.Transmitter
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration", TypeName="UVG-LAA-SalaryType")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
    public class UVGLAASalaryType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private TimePeriodType accountingTimeField;
        
        private string uVGLAACodeField;
        
        private decimal uVGLAAGrossSalaryField;
        
        private decimal uVGLAABaseSalaryField;
        
        private decimal uVGLAAContributorySalaryField;
        
        private string institutionIDRefField;
        
		[System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public TimePeriodType AccountingTime {
            get {
                return this.accountingTimeField;
            }
            set {
                this.accountingTimeField = value;
                this.RaisePropertyChanged("AccountingTime");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute("UVG-LAA-Code", DataType="NMTOKEN", Order=1)]
        public string UVGLAACode {
            get {
                return this.uVGLAACodeField;
            }
            set {
                this.uVGLAACodeField = value;
                this.RaisePropertyChanged("UVGLAACode");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute("UVG-LAA-GrossSalary", Order=2)]
        public decimal UVGLAAGrossSalary {
            get {
                return this.uVGLAAGrossSalaryField;
            }
            set {
                this.uVGLAAGrossSalaryField = value;
                this.RaisePropertyChanged("UVGLAAGrossSalary");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute("UVG-LAA-BaseSalary", Order=3)]
        public decimal UVGLAABaseSalary {
            get {
                return this.uVGLAABaseSalaryField;
            }
            set {
                this.uVGLAABaseSalaryField = value;
                this.RaisePropertyChanged("UVGLAABaseSalary");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute("UVG-LAA-ContributorySalary", Order=4)]
        public decimal UVGLAAContributorySalary {
            get {
                return this.uVGLAAContributorySalaryField;
            }
            set {
                this.uVGLAAContributorySalaryField = value;
                this.RaisePropertyChanged("UVGLAAContributorySalary");
            }
        }
        
		[System.Xml.Serialization.XmlAttributeAttribute()]
        public string institutionIDRef {
            get {
                return this.institutionIDRefField;
            }
            set {
                this.institutionIDRefField = value;
                this.RaisePropertyChanged("institutionIDRef");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

	[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration", TypeName="AHV-AVS-SalaryType")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
    public class AHVAVSSalaryType : object, System.ComponentModel.INotifyPropertyChanged {

        private TimePeriodType accountingTimeField;
        
        private decimal aHVAVSIncomeField;
        
        private decimal aHVAVSOpenField;
        
        private bool aHVAVSOpenFieldSpecified;
        
        private decimal aLVACIncomeField;

        private decimal aLVZACSIncomeField;
        
        private bool aLVZACSIncomeFieldSpecified;
        
        private decimal aLVACOpenField;
        
        private bool aLVACOpenFieldSpecified;
        
        private string institutionIDRefField;
        
		[System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public TimePeriodType AccountingTime {
            get {
                return this.accountingTimeField;
            }
            set {
                this.accountingTimeField = value;
                this.RaisePropertyChanged("AccountingTime");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute("AHV-AVS-Income", Order=1)]
        public decimal AHVAVSIncome {
            get {
                return this.aHVAVSIncomeField;
            }
            set {
                this.aHVAVSIncomeField = value;
                this.RaisePropertyChanged("AHVAVSIncome");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute("AHV-AVS-Open", Order=2)]
        public decimal AHVAVSOpen {
            get {
                return this.aHVAVSOpenField;
            }
            set {
                this.aHVAVSOpenField = value;
                this.RaisePropertyChanged("AHVAVSOpen");
            }
        }

		[System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AHVAVSOpenSpecified {
            get {
                return this.aHVAVSOpenFieldSpecified;
            }
            set {
                this.aHVAVSOpenFieldSpecified = value;
                this.RaisePropertyChanged("AHVAVSOpenSpecified");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute("ALV-AC-Income", Order=3)]
        public decimal ALVACIncome {
            get {
                return this.aLVACIncomeField;
            }
            set {
                this.aLVACIncomeField = value;
                this.RaisePropertyChanged("ALVACIncome");
            }
        }

		[System.Xml.Serialization.XmlElementAttribute("ALVZ-ACS-Income", Order=4)]
        public decimal ALVZACSIncome {
            get {
                return this.aLVZACSIncomeField;
            }
            set {
                this.aLVZACSIncomeField = value;
                this.RaisePropertyChanged("ALVZACSIncome");
            }
        }
        
		[System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ALVZACSIncomeSpecified {
            get {
                return this.aLVZACSIncomeFieldSpecified;
            }
            set {
                this.aLVZACSIncomeFieldSpecified = value;
                this.RaisePropertyChanged("ALVZACSIncomeSpecified");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute("ALV-AC-Open", Order=5)]
        public decimal ALVACOpen {
            get {
                return this.aLVACOpenField;
            }
            set {
                this.aLVACOpenField = value;
                this.RaisePropertyChanged("ALVACOpen");
            }
        }
        
		[System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ALVACOpenSpecified {
            get {
                return this.aLVACOpenFieldSpecified;
            }
            set {
                this.aLVACOpenFieldSpecified = value;
                this.RaisePropertyChanged("ALVACOpenSpecified");
            }
        }
        
		[System.Xml.Serialization.XmlAttributeAttribute()]
        public string institutionIDRef {
            get {
                return this.institutionIDRefField;
            }
            set {
                this.institutionIDRefField = value;
                this.RaisePropertyChanged("institutionIDRef");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

	[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
    public class WorkingTimeType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private object itemField;
        
		[System.Xml.Serialization.XmlElementAttribute("WeeklyLessons", typeof(string), DataType="integer", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("WeeklyHours", typeof(decimal), Order=0)]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
                this.RaisePropertyChanged("Item");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

	[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
    public class WorkType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private WorkingTimeType workingTimeField;
        
        private string activityRateField;
        
        private string yearsOfServiceField;
        
        private System.DateTime withdrawalDateField;
        
        private bool withdrawalDateFieldSpecified;
        
        private CantonType workplaceCantonField;
        
        private EmptyType1 agriculturalEmployeeField;
        
        private EmptyType1 apprenticeField;
        
        private string leaveEntitlementField;
        
		[System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public WorkingTimeType WorkingTime {
            get {
                return this.workingTimeField;
            }
            set {
                this.workingTimeField = value;
                this.RaisePropertyChanged("WorkingTime");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(DataType="integer", Order=1)]
        public string ActivityRate {
            get {
                return this.activityRateField;
            }
            set {
                this.activityRateField = value;
                this.RaisePropertyChanged("ActivityRate");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(DataType="integer", Order=2)]
        public string YearsOfService {
            get {
                return this.yearsOfServiceField;
            }
            set {
                this.yearsOfServiceField = value;
                this.RaisePropertyChanged("YearsOfService");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=3)]
        public System.DateTime WithdrawalDate {
            get {
                return this.withdrawalDateField;
            }
            set {
                this.withdrawalDateField = value;
                this.RaisePropertyChanged("WithdrawalDate");
            }
        }

		[System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WithdrawalDateSpecified {
            get {
                return this.withdrawalDateFieldSpecified;
            }
            set {
                this.withdrawalDateFieldSpecified = value;
                this.RaisePropertyChanged("WithdrawalDateSpecified");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public CantonType WorkplaceCanton {
            get {
                return this.workplaceCantonField;
            }
            set {
                this.workplaceCantonField = value;
                this.RaisePropertyChanged("WorkplaceCanton");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public EmptyType1 AgriculturalEmployee {
            get {
                return this.agriculturalEmployeeField;
            }
            set {
                this.agriculturalEmployeeField = value;
                this.RaisePropertyChanged("AgriculturalEmployee");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public EmptyType1 Apprentice {
            get {
                return this.apprenticeField;
            }
            set {
                this.apprenticeField = value;
                this.RaisePropertyChanged("Apprentice");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(DataType="integer", Order=7)]
        public string LeaveEntitlement {
            get {
                return this.leaveEntitlementField;
            }
            set {
                this.leaveEntitlementField = value;
                this.RaisePropertyChanged("LeaveEntitlement");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

	[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ParticularsType : object, System.ComponentModel.INotifyPropertyChanged {

        private SocialInsuranceIdentificationType socialInsuranceIdentificationField;
        
        private string employeeNumberField;
        
        private string lastnameField;
        
        private string firstnameField;
        
        private SexType sexField;
        
        private System.DateTime dateOfBirthField;
        
        private string nationalityField;
        
        private CivilStatusType civilStatusField;
        
        private bool singleParentField;
        
        private bool singleParentFieldSpecified;
        
        private AddressType addressField;
        
        private CantonType residenceCantonField;
        
        private ResidenceCategoryType residenceCategoryField;
        
        private bool residenceCategoryFieldSpecified;
        
        private DegreeOfRelationshipType degreeOfRelationshipField;
        
        private bool degreeOfRelationshipFieldSpecified;
        
		[System.Xml.Serialization.XmlElementAttribute("Social-InsuranceIdentification", Order=0)]
        public SocialInsuranceIdentificationType SocialInsuranceIdentification {
            get {
                return this.socialInsuranceIdentificationField;
            }
            set {
                this.socialInsuranceIdentificationField = value;
                this.RaisePropertyChanged("SocialInsuranceIdentification");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string EmployeeNumber {
            get {
                return this.employeeNumberField;
            }
            set {
                this.employeeNumberField = value;
                this.RaisePropertyChanged("EmployeeNumber");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string Lastname {
            get {
                return this.lastnameField;
            }
            set {
                this.lastnameField = value;
                this.RaisePropertyChanged("Lastname");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string Firstname {
            get {
                return this.firstnameField;
            }
            set {
                this.firstnameField = value;
                this.RaisePropertyChanged("Firstname");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public SexType Sex {
            get {
                return this.sexField;
            }
            set {
                this.sexField = value;
                this.RaisePropertyChanged("Sex");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=5)]
        public System.DateTime DateOfBirth {
            get {
                return this.dateOfBirthField;
            }
            set {
                this.dateOfBirthField = value;
                this.RaisePropertyChanged("DateOfBirth");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string Nationality {
            get {
                return this.nationalityField;
            }
            set {
                this.nationalityField = value;
                this.RaisePropertyChanged("Nationality");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public CivilStatusType CivilStatus {
            get {
                return this.civilStatusField;
            }
            set {
                this.civilStatusField = value;
                this.RaisePropertyChanged("CivilStatus");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public bool SingleParent {
            get {
                return this.singleParentField;
            }
            set {
                this.singleParentField = value;
                this.RaisePropertyChanged("SingleParent");
            }
        }
        
		[System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SingleParentSpecified {
            get {
                return this.singleParentFieldSpecified;
            }
            set {
                this.singleParentFieldSpecified = value;
                this.RaisePropertyChanged("SingleParentSpecified");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public AddressType Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
                this.RaisePropertyChanged("Address");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public CantonType ResidenceCanton {
            get {
                return this.residenceCantonField;
            }
            set {
                this.residenceCantonField = value;
                this.RaisePropertyChanged("ResidenceCanton");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public ResidenceCategoryType ResidenceCategory {
            get {
                return this.residenceCategoryField;
            }
            set {
                this.residenceCategoryField = value;
                this.RaisePropertyChanged("ResidenceCategory");
            }
        }
        
		[System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ResidenceCategorySpecified {
            get {
                return this.residenceCategoryFieldSpecified;
            }
            set {
                this.residenceCategoryFieldSpecified = value;
                this.RaisePropertyChanged("ResidenceCategorySpecified");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public DegreeOfRelationshipType DegreeOfRelationship {
            get {
                return this.degreeOfRelationshipField;
            }
            set {
                this.degreeOfRelationshipField = value;
                this.RaisePropertyChanged("DegreeOfRelationship");
            }
        }
        
		[System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DegreeOfRelationshipSpecified {
            get {
                return this.degreeOfRelationshipFieldSpecified;
            }
            set {
                this.degreeOfRelationshipFieldSpecified = value;
                this.RaisePropertyChanged("DegreeOfRelationshipSpecified");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

	[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
    public class AddressType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string complementaryLineField;
        
        private string streetField;
        
        private string postboxField;
        
        private string localityField;
        
        private string zIPCodeField;
        
        private string cityField;
        
        private string countryField;
        
		[System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string ComplementaryLine {
            get {
                return this.complementaryLineField;
            }
            set {
                this.complementaryLineField = value;
                this.RaisePropertyChanged("ComplementaryLine");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Street {
            get {
                return this.streetField;
            }
            set {
                this.streetField = value;
                this.RaisePropertyChanged("Street");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string Postbox {
            get {
                return this.postboxField;
            }
            set {
                this.postboxField = value;
                this.RaisePropertyChanged("Postbox");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string Locality {
            get {
                return this.localityField;
            }
            set {
                this.localityField = value;
                this.RaisePropertyChanged("Locality");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute("ZIP-Code", Order=4)]
        public string ZIPCode {
            get {
                return this.zIPCodeField;
            }
            set {
                this.zIPCodeField = value;
                this.RaisePropertyChanged("ZIPCode");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string City {
            get {
                return this.cityField;
            }
            set {
                this.cityField = value;
                this.RaisePropertyChanged("City");
            }
        }
        
		[System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string Country {
            get {
                return this.countryField;
            }
            set {
                this.countryField = value;
                this.RaisePropertyChanged("Country");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
}
