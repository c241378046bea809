namespace Ch.Brirelio.Transmitter.Proxy {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="BVG-LPP-ContributionType", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class BVGLPPContributionType {
        
        private decimal regularField;
        
        private bool regularFieldSpecified;
        
        private decimal purchaseField;
        
        private bool purchaseFieldSpecified;
        
        /// <remarks/>
        public decimal Regular {
            get {
                return this.regularField;
            }
            set {
                this.regularField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RegularSpecified {
            get {
                return this.regularFieldSpecified;
            }
            set {
                this.regularFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal Purchase {
            get {
                return this.purchaseField;
            }
            set {
                this.purchaseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PurchaseSpecified {
            get {
                return this.purchaseFieldSpecified;
            }
            set {
                this.purchaseFieldSpecified = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class FringeBenefitsType {
        
        private decimal foodLodgingField;
        
        private bool foodLodgingFieldSpecified;
        
        private decimal companyCarField;
        
        private bool companyCarFieldSpecified;
        
        private SortSumType otherField;
        
        /// <remarks/>
        public decimal FoodLodging {
            get {
                return this.foodLodgingField;
            }
            set {
                this.foodLodgingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FoodLodgingSpecified {
            get {
                return this.foodLodgingFieldSpecified;
            }
            set {
                this.foodLodgingFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal CompanyCar {
            get {
                return this.companyCarField;
            }
            set {
                this.companyCarField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CompanyCarSpecified {
            get {
                return this.companyCarFieldSpecified;
            }
            set {
                this.companyCarFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public SortSumType Other {
            get {
                return this.otherField;
            }
            set {
                this.otherField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TaxAnnuityType {
        
        private TimePeriodType periodField;
        
        private decimal incomeField;
        
        private decimal grossIncomeField;
        
        private decimal netIncomeField;
        
        /// <remarks/>
        public TimePeriodType Period {
            get {
                return this.periodField;
            }
            set {
                this.periodField = value;
            }
        }
        
        /// <remarks/>
        public decimal Income {
            get {
                return this.incomeField;
            }
            set {
                this.incomeField = value;
            }
        }
        
        /// <remarks/>
        public decimal GrossIncome {
            get {
                return this.grossIncomeField;
            }
            set {
                this.grossIncomeField = value;
            }
        }
        
        /// <remarks/>
        public decimal NetIncome {
            get {
                return this.netIncomeField;
            }
            set {
                this.netIncomeField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TaxSalariesType {
        
        private TaxAnnuityType[] taxAnnuityField;
        
        private TaxSalaryType[] taxSalaryField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TaxAnnuity")]
        public TaxAnnuityType[] TaxAnnuity {
            get {
                return this.taxAnnuityField;
            }
            set {
                this.taxAnnuityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TaxSalary")]
        public TaxSalaryType[] TaxSalary {
            get {
                return this.taxSalaryField;
            }
            set {
                this.taxSalaryField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="FAK-CAF-SalaryType", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class FAKCAFSalaryType {
        
        private TimePeriodType fAKCAFPeriodField;
        
        private decimal fAKCAFContributorySalaryField;
        
        private decimal fAKCAFFamilyIncomeSupplementField;
        
        private bool fAKCAFFamilyIncomeSupplementFieldSpecified;
        
        private CantonType fAKCAFWorkplaceCantonField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FAK-CAF-Period")]
        public TimePeriodType FAKCAFPeriod {
            get {
                return this.fAKCAFPeriodField;
            }
            set {
                this.fAKCAFPeriodField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FAK-CAF-ContributorySalary")]
        public decimal FAKCAFContributorySalary {
            get {
                return this.fAKCAFContributorySalaryField;
            }
            set {
                this.fAKCAFContributorySalaryField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FAK-CAF-FamilyIncomeSupplement")]
        public decimal FAKCAFFamilyIncomeSupplement {
            get {
                return this.fAKCAFFamilyIncomeSupplementField;
            }
            set {
                this.fAKCAFFamilyIncomeSupplementField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FAKCAFFamilyIncomeSupplementSpecified {
            get {
                return this.fAKCAFFamilyIncomeSupplementFieldSpecified;
            }
            set {
                this.fAKCAFFamilyIncomeSupplementFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FAK-CAF-WorkplaceCanton")]
        public CantonType FAKCAFWorkplaceCanton {
            get {
                return this.fAKCAFWorkplaceCantonField;
            }
            set {
                this.fAKCAFWorkplaceCantonField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="BVG-LPP-SalaryType", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class BVGLPPSalaryType {
        
        private TimePeriodType accountingTimeField;
        
        private string bVGLPPCodeField;
        
        private decimal bVGLPPAHVAVSSalaryField;
        
        private string institutionIDRefField;
        
        /// <remarks/>
        public TimePeriodType AccountingTime {
            get {
                return this.accountingTimeField;
            }
            set {
                this.accountingTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BVG-LPP-Code", DataType="NMTOKEN")]
        public string BVGLPPCode {
            get {
                return this.bVGLPPCodeField;
            }
            set {
                this.bVGLPPCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BVG-LPP-AHV-AVS-Salary")]
        public decimal BVGLPPAHVAVSSalary {
            get {
                return this.bVGLPPAHVAVSSalaryField;
            }
            set {
                this.bVGLPPAHVAVSSalaryField = value;
            }
        }
        
        /// <remarks/>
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
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="KTG-AMC-SalaryType", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class KTGAMCSalaryType {
        
        private TimePeriodType accountingTimeField;
        
        private string kTGAMCCodeField;
        
        private decimal referenceAHVAVSSalaryField;
        
        private decimal kTGAMCContributorySalaryField;
        
        private string institutionIDRefField;
        
        /// <remarks/>
        public TimePeriodType AccountingTime {
            get {
                return this.accountingTimeField;
            }
            set {
                this.accountingTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("KTG-AMC-Code", DataType="NMTOKEN")]
        public string KTGAMCCode {
            get {
                return this.kTGAMCCodeField;
            }
            set {
                this.kTGAMCCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Reference-AHV-AVS-Salary")]
        public decimal ReferenceAHVAVSSalary {
            get {
                return this.referenceAHVAVSSalaryField;
            }
            set {
                this.referenceAHVAVSSalaryField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("KTG-AMC-ContributorySalary")]
        public decimal KTGAMCContributorySalary {
            get {
                return this.kTGAMCContributorySalaryField;
            }
            set {
                this.kTGAMCContributorySalaryField = value;
            }
        }
        
        /// <remarks/>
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
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="UVGZ-LAAC-SalaryType", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class UVGZLAACSalaryType {
        
        private TimePeriodType accountingTimeField;
        
        private string uVGZLAACCodeField;
        
        private decimal uVGZLAACBaseSalaryField;
        
        private decimal uVGZLAACContributorySalaryField;
        
        private string institutionIDRefField;
        
        /// <remarks/>
        public TimePeriodType AccountingTime {
            get {
                return this.accountingTimeField;
            }
            set {
                this.accountingTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UVGZ-LAAC-Code", DataType="NMTOKEN")]
        public string UVGZLAACCode {
            get {
                return this.uVGZLAACCodeField;
            }
            set {
                this.uVGZLAACCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UVGZ-LAAC-BaseSalary")]
        public decimal UVGZLAACBaseSalary {
            get {
                return this.uVGZLAACBaseSalaryField;
            }
            set {
                this.uVGZLAACBaseSalaryField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UVGZ-LAAC-ContributorySalary")]
        public decimal UVGZLAACContributorySalary {
            get {
                return this.uVGZLAACContributorySalaryField;
            }
            set {
                this.uVGZLAACContributorySalaryField = value;
            }
        }
        
        /// <remarks/>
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
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="UVG-LAA-SalaryType", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class UVGLAASalaryType {
        
        private TimePeriodType accountingTimeField;
        
        private string uVGLAACodeField;
        
        private decimal uVGLAAGrossSalaryField;
        
        private decimal uVGLAABaseSalaryField;
        
        private decimal uVGLAAContributorySalaryField;
        
        private string institutionIDRefField;
        
        /// <remarks/>
        public TimePeriodType AccountingTime {
            get {
                return this.accountingTimeField;
            }
            set {
                this.accountingTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UVG-LAA-Code", DataType="NMTOKEN")]
        public string UVGLAACode {
            get {
                return this.uVGLAACodeField;
            }
            set {
                this.uVGLAACodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UVG-LAA-GrossSalary")]
        public decimal UVGLAAGrossSalary {
            get {
                return this.uVGLAAGrossSalaryField;
            }
            set {
                this.uVGLAAGrossSalaryField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UVG-LAA-BaseSalary")]
        public decimal UVGLAABaseSalary {
            get {
                return this.uVGLAABaseSalaryField;
            }
            set {
                this.uVGLAABaseSalaryField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UVG-LAA-ContributorySalary")]
        public decimal UVGLAAContributorySalary {
            get {
                return this.uVGLAAContributorySalaryField;
            }
            set {
                this.uVGLAAContributorySalaryField = value;
            }
        }
        
        /// <remarks/>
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
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="AHV-AVS-SalaryType", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class AHVAVSSalaryType {
        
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
        
        /// <remarks/>
        public TimePeriodType AccountingTime {
            get {
                return this.accountingTimeField;
            }
            set {
                this.accountingTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AHV-AVS-Income")]
        public decimal AHVAVSIncome {
            get {
                return this.aHVAVSIncomeField;
            }
            set {
                this.aHVAVSIncomeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AHV-AVS-Open")]
        public decimal AHVAVSOpen {
            get {
                return this.aHVAVSOpenField;
            }
            set {
                this.aHVAVSOpenField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AHVAVSOpenSpecified {
            get {
                return this.aHVAVSOpenFieldSpecified;
            }
            set {
                this.aHVAVSOpenFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ALV-AC-Income")]
        public decimal ALVACIncome {
            get {
                return this.aLVACIncomeField;
            }
            set {
                this.aLVACIncomeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ALVZ-ACS-Income")]
        public decimal ALVZACSIncome {
            get {
                return this.aLVZACSIncomeField;
            }
            set {
                this.aLVZACSIncomeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ALVZACSIncomeSpecified {
            get {
                return this.aLVZACSIncomeFieldSpecified;
            }
            set {
                this.aLVZACSIncomeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ALV-AC-Open")]
        public decimal ALVACOpen {
            get {
                return this.aLVACOpenField;
            }
            set {
                this.aLVACOpenField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ALVACOpenSpecified {
            get {
                return this.aLVACOpenFieldSpecified;
            }
            set {
                this.aLVACOpenFieldSpecified = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TaxSalaryType {
        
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
        
        private BVGLPPContributionType bVGLPPContributionField;
        
        private decimal netIncomeField;
        
        private decimal deductionAtSourceField;
        
        private bool deductionAtSourceFieldSpecified;
        
        private ChargesRuleType chargesRuleField;
        
        private ChargesType chargesField;
        
        private string otherFringeBenefitsField;
        
        private StandardRemarkType standardRemarkField;
        
        private string remarkField;
        
        /// <remarks/>
        public TimePeriodType Period {
            get {
                return this.periodField;
            }
            set {
                this.periodField = value;
            }
        }
        
        /// <remarks/>
        public EmptyType1 FreeTransport {
            get {
                return this.freeTransportField;
            }
            set {
                this.freeTransportField = value;
            }
        }
        
        /// <remarks/>
        public EmptyType1 CanteenLunchCheck {
            get {
                return this.canteenLunchCheckField;
            }
            set {
                this.canteenLunchCheckField = value;
            }
        }
        
        /// <remarks/>
        public decimal Income {
            get {
                return this.incomeField;
            }
            set {
                this.incomeField = value;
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
            }
        }
        
        /// <remarks/>
        public FringeBenefitsType FringeBenefits {
            get {
                return this.fringeBenefitsField;
            }
            set {
                this.fringeBenefitsField = value;
            }
        }
        
        /// <remarks/>
        public SortSumType SporadicBenefits {
            get {
                return this.sporadicBenefitsField;
            }
            set {
                this.sporadicBenefitsField = value;
            }
        }
        
        /// <remarks/>
        public SortSumType CapitalPayment {
            get {
                return this.capitalPaymentField;
            }
            set {
                this.capitalPaymentField = value;
            }
        }
        
        /// <remarks/>
        public decimal OwnershipRight {
            get {
                return this.ownershipRightField;
            }
            set {
                this.ownershipRightField = value;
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
            }
        }
        
        /// <remarks/>
        public decimal BoardOfDirectorsRemuneration {
            get {
                return this.boardOfDirectorsRemunerationField;
            }
            set {
                this.boardOfDirectorsRemunerationField = value;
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
            }
        }
        
        /// <remarks/>
        public SortSumType OtherBenefits {
            get {
                return this.otherBenefitsField;
            }
            set {
                this.otherBenefitsField = value;
            }
        }
        
        /// <remarks/>
        public decimal GrossIncome {
            get {
                return this.grossIncomeField;
            }
            set {
                this.grossIncomeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AHV-ALV-NBUV-AVS-AC-AANP-Contribution")]
        public decimal AHVALVNBUVAVSACAANPContribution {
            get {
                return this.aHVALVNBUVAVSACAANPContributionField;
            }
            set {
                this.aHVALVNBUVAVSACAANPContributionField = value;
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
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BVG-LPP-Contribution")]
        public BVGLPPContributionType BVGLPPContribution {
            get {
                return this.bVGLPPContributionField;
            }
            set {
                this.bVGLPPContributionField = value;
            }
        }
        
        /// <remarks/>
        public decimal NetIncome {
            get {
                return this.netIncomeField;
            }
            set {
                this.netIncomeField = value;
            }
        }
        
        /// <remarks/>
        public decimal DeductionAtSource {
            get {
                return this.deductionAtSourceField;
            }
            set {
                this.deductionAtSourceField = value;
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
            }
        }
        
        /// <remarks/>
        public ChargesRuleType ChargesRule {
            get {
                return this.chargesRuleField;
            }
            set {
                this.chargesRuleField = value;
            }
        }
        
        /// <remarks/>
        public ChargesType Charges {
            get {
                return this.chargesField;
            }
            set {
                this.chargesField = value;
            }
        }
        
        /// <remarks/>
        public string OtherFringeBenefits {
            get {
                return this.otherFringeBenefitsField;
            }
            set {
                this.otherFringeBenefitsField = value;
            }
        }
        
        /// <remarks/>
        public StandardRemarkType StandardRemark {
            get {
                return this.standardRemarkField;
            }
            set {
                this.standardRemarkField = value;
            }
        }
        
        /// <remarks/>
        public string Remark {
            get {
                return this.remarkField;
            }
            set {
                this.remarkField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class WorkingTimeType {
        
        private object itemField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("WeeklyHours", typeof(decimal))]
        [System.Xml.Serialization.XmlElementAttribute("WeeklyLessons", typeof(string), DataType="integer")]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class WorkType {
        
        private WorkingTimeType workingTimeField;
        
        private string activityRateField;
        
        private string yearsOfServiceField;
        
        private System.DateTime withdrawalDateField;
        
        private bool withdrawalDateFieldSpecified;
        
        private CantonType workplaceCantonField;
        
        private EmptyType1 agriculturalEmployeeField;
        
        private EmptyType1 apprenticeField;
        
        /// <remarks/>
        public WorkingTimeType WorkingTime {
            get {
                return this.workingTimeField;
            }
            set {
                this.workingTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string ActivityRate {
            get {
                return this.activityRateField;
            }
            set {
                this.activityRateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string YearsOfService {
            get {
                return this.yearsOfServiceField;
            }
            set {
                this.yearsOfServiceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime WithdrawalDate {
            get {
                return this.withdrawalDateField;
            }
            set {
                this.withdrawalDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WithdrawalDateSpecified {
            get {
                return this.withdrawalDateFieldSpecified;
            }
            set {
                this.withdrawalDateFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public CantonType WorkplaceCanton {
            get {
                return this.workplaceCantonField;
            }
            set {
                this.workplaceCantonField = value;
            }
        }
        
        /// <remarks/>
        public EmptyType1 AgriculturalEmployee {
            get {
                return this.agriculturalEmployeeField;
            }
            set {
                this.agriculturalEmployeeField = value;
            }
        }
        
        /// <remarks/>
        public EmptyType1 Apprentice {
            get {
                return this.apprenticeField;
            }
            set {
                this.apprenticeField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SV-AS-AHV-AVS-NumberType", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SVASAHVAVSNumberType {
        
        private string sVASNumberField;
        
        private string aHVAVSNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SV-AS-Number", DataType="NMTOKEN")]
        public string SVASNumber {
            get {
                return this.sVASNumberField;
            }
            set {
                this.sVASNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AHV-AVS-Number", DataType="NMTOKEN")]
        public string AHVAVSNumber {
            get {
                return this.aHVAVSNumberField;
            }
            set {
                this.aHVAVSNumberField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Social-InsuranceIdentificationType", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SocialInsuranceIdentificationType {
        
        private object itemField;
        
        private ItemChoiceType itemElementNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AHV-AVS-Number", typeof(string), DataType="NMTOKEN")]
        [System.Xml.Serialization.XmlElementAttribute("SV-AS-Number", typeof(string), DataType="NMTOKEN")]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        [System.Xml.Serialization.XmlElementAttribute("SV-AS-AHV-AVS-Number", typeof(SVASAHVAVSNumberType))]
        [System.Xml.Serialization.XmlElementAttribute("unknown", typeof(EmptyType1))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
    }
}
