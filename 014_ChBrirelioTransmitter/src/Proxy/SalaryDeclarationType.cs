namespace Ch.Brirelio.Transmitter.Proxy {
    using System.Xml.Serialization;
        
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    [System.Xml.Serialization.XmlRootAttribute("SalaryDeclaration", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationContainer", IsNullable=false)]
    public class SalaryDeclarationType {
        
        private CompanyType companyField;
        
        public CompanyType Company {
            get {
                return this.companyField;
            }
            set {
                this.companyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public class CompanyType {
        
        private string companyNameField;
        
        private CustomerIdentificationType customerIdentificationField;
        
        private PersonType[] staffField;
        
        private SalaryTotalsType salaryTotalsField;
        
        public string CompanyName {
            get {
                return this.companyNameField;
            }
            set {
                this.companyNameField = value;
            }
        }
        
        public CustomerIdentificationType CustomerIdentification {
            get {
                return this.customerIdentificationField;
            }
            set {
                this.customerIdentificationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute("Staff")]
        [System.Xml.Serialization.XmlArrayItemAttribute("Person", IsNullable=false)]
        public PersonType[] Staff {
            get {
                return this.staffField;
            }
            set {
                this.staffField = value;
            }
        }
        
        public SalaryTotalsType SalaryTotals {
            get {
                return this.salaryTotalsField;
            }
            set {
                this.salaryTotalsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public class PersonType {
        
        private SocialInsuranceIdentificationType socialInsuranceIdentificationField;
        
        private string lastnameField;
        
        private string firstnameField;
        
        private WorkType workField;
        
        private AHVAVSSalaryType[] aHVAVSSalaryField;
        
        private UVGLAASalaryType[] uVGLAASalaryField;
        
        private UVGZLAACSalaryType[] uVGZLAACSalaryField;
        
        private KTGAMCSalaryType[] kTGAMCSalaryField;
        
        private BVGLPPSalaryType[] bVGLPPSalaryField;
        
        private FAKCAFSalaryType[] fAKCAFSalaryField;
        
        private TaxSalariesType taxSalariesField;
        
        private StatisticSalaryType statisticSalaryField;
        
        [System.Xml.Serialization.XmlElementAttribute("Social-InsuranceIdentification")]
        public SocialInsuranceIdentificationType SocialInsuranceIdentification {
            get {
                return this.socialInsuranceIdentificationField;
            }
            set {
                this.socialInsuranceIdentificationField = value;
            }
        }
        
        public string Lastname {
            get {
                return this.lastnameField;
            }
            set {
                this.lastnameField = value;
            }
        }
        
        public string Firstname {
            get {
                return this.firstnameField;
            }
            set {
                this.firstnameField = value;
            }
        }
        
        public WorkType Work {
            get {
                return this.workField;
            }
            set {
                this.workField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("AHV-AVS-Salary")]
        public AHVAVSSalaryType[] AHVAVSSalary {
            get {
                return this.aHVAVSSalaryField;
            }
            set {
                this.aHVAVSSalaryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("UVG-LAA-Salary")]
        public UVGLAASalaryType[] UVGLAASalary {
            get {
                return this.uVGLAASalaryField;
            }
            set {
                this.uVGLAASalaryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("UVGZ-LAAC-Salary")]
        public UVGZLAACSalaryType[] UVGZLAACSalary {
            get {
                return this.uVGZLAACSalaryField;
            }
            set {
                this.uVGZLAACSalaryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("KTG-AMC-Salary")]
        public KTGAMCSalaryType[] KTGAMCSalary {
            get {
                return this.kTGAMCSalaryField;
            }
            set {
                this.kTGAMCSalaryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BVG-LPP-Salary")]
        public BVGLPPSalaryType[] BVGLPPSalary {
            get {
                return this.bVGLPPSalaryField;
            }
            set {
                this.bVGLPPSalaryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FAK-CAF-Salary")]
        public FAKCAFSalaryType[] FAKCAFSalary {
            get {
                return this.fAKCAFSalaryField;
            }
            set {
                this.fAKCAFSalaryField = value;
            }
        }
        
        public TaxSalariesType TaxSalaries {
            get {
                return this.taxSalariesField;
            }
            set {
                this.taxSalariesField = value;
            }
        }
        
        public StatisticSalaryType StatisticSalary {
            get {
                return this.statisticSalaryField;
            }
            set {
                this.statisticSalaryField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="UVG-LAA-TotalsType", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public class UVGLAATotalsType {
        
        private decimal uVGLAAMasterTotalField;
        
        private string institutionIDRefField;
        
        [System.Xml.Serialization.XmlElementAttribute("UVG-LAA-MasterTotal")]
        public decimal UVGLAAMasterTotal {
            get {
                return this.uVGLAAMasterTotalField;
            }
            set {
                this.uVGLAAMasterTotalField = value;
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="UVGZ-LAAC-TotalsType", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public class UVGZLAACTotalsType {
        
        private decimal uVGZLAACMasterTotalField;
        
        private string institutionIDRefField;
        
        [System.Xml.Serialization.XmlElementAttribute("UVGZ-LAAC-MasterTotal")]
        public decimal UVGZLAACMasterTotal {
            get {
                return this.uVGZLAACMasterTotalField;
            }
            set {
                this.uVGZLAACMasterTotalField = value;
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="KTG-AMC-TotalsType", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public class KTGAMCTotalsType {
        
        private decimal kTGAMCMasterTotalField;
        
        private string institutionIDRefField;
        
        [System.Xml.Serialization.XmlElementAttribute("KTG-AMC-MasterTotal")]
        public decimal KTGAMCMasterTotal {
            get {
                return this.kTGAMCMasterTotalField;
            }
            set {
                this.kTGAMCMasterTotalField = value;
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="FAK-CAF-FLG-LFA-TotalsType", Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public class FAKCAFFLGLFATotalsType {
        
        private decimal totalFAKCAFContributorySalaryField;
        
        private string institutionIDRefField;
        
        [System.Xml.Serialization.XmlElementAttribute("Total-FAK-CAF-ContributorySalary")]
        public decimal TotalFAKCAFContributorySalary {
            get {
                return this.totalFAKCAFContributorySalaryField;
            }
            set {
                this.totalFAKCAFContributorySalaryField = value;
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public enum CantonType {
        
        AG,
        
        AI,
        
        AR,
        
        BE,
        
        BL,
        
        BS,
        
        FR,
        
        GE,
        
        GL,
        
        GR,
        
        JU,
        
        LU,
        
        NE,
        
        NW,
        
        OW,
        
        SG,
        
        SH,
        
        SO,
        
        SZ,
        
        TG,
        
        TI,
        
        UR,
        
        VD,
        
        VS,
        
        ZG,
        
        ZH,
        
        EX,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration", IncludeInSchema=false)]
    public enum ItemChoiceType {
        
        [System.Xml.Serialization.XmlEnumAttribute("AHV-AVS-Number")]
        AHVAVSNumber,
        
        [System.Xml.Serialization.XmlEnumAttribute("SV-AS-Number")]
        SVASNumber,
        
        [System.Xml.Serialization.XmlEnumAttribute("SV-AS-AHV-AVS-Number")]
        SVASAHVAVSNumber,
        
        unknown,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public enum EducationType {
        
        university,
        
        higherEducation,
        
        higherVocEducation,
        
        teacherCertificate,
        
        universityEntranceCertificate,
        
        vocEducationCompl,
        
        enterpriseEducation,
        
        mandatorySchoolOnly,
        
        doctorate,
        
        other,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public enum SkillType {
        
        mostDemanding,
        
        independent,
        
        professional,
        
        simple,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public enum PositionType {
        
        topManagement,
        
        middleManagement,
        
        lowerManagement,
        
        lowestManagement,
        
        noManagement,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
    public enum WageFormType {
        
        monthlyWage,
        
        hourlyWage,
        
        pieceWage,
    }
}
