// The leaf types of the ELM 3.0 (sd/20090803) salary model that the generated model classes name,
// in svcutil's form and in the 2009 namespace (014's types of the same names are ELM 2.0's).
using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(TypeName="EmptyType", Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
public class EmptyType1 {
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(TypeName="Social-InsuranceIdentificationType", Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
public class SocialInsuranceIdentificationType {
    
    private object itemField;
    
    private ItemChoiceType1 itemElementNameField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("AHV-AVS-Number", typeof(string))]
    [System.Xml.Serialization.XmlElementAttribute("SV-AS-AHV-AVS-Number", typeof(string))]
    [System.Xml.Serialization.XmlElementAttribute("SV-AS-Number", typeof(string))]
    [System.Xml.Serialization.XmlElementAttribute("unknown", typeof(EmptyType1))]
    [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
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
    public ItemChoiceType1 ItemElementName {
        get {
            return this.itemElementNameField;
        }
        set {
            this.itemElementNameField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
public class GenericCustomerIdentificationMultiType {
    
    private string insuranceIDField;
    
    private string customerIdentityField;
    
    private string contractIdentityField;
    
    private string institutionIDField;
    
    /// <remarks/>
    public string InsuranceID {
        get {
            return this.insuranceIDField;
        }
        set {
            this.insuranceIDField = value;
        }
    }
    
    /// <remarks/>
    public string CustomerIdentity {
        get {
            return this.customerIdentityField;
        }
        set {
            this.customerIdentityField = value;
        }
    }
    
    /// <remarks/>
    public string ContractIdentity {
        get {
            return this.contractIdentityField;
        }
        set {
            this.contractIdentityField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="ID")]
    public string institutionID {
        get {
            return this.institutionIDField;
        }
        set {
            this.institutionIDField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(TypeName="BVG-LPP-CustomerIdentificationMultiType", Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
public class BVGLPPCustomerIdentificationMultiType : GenericCustomerIdentificationMultiType {
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
public enum SexType {
    
    /// <remarks/>
    M,
    
    /// <remarks/>
    F,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
public enum ResidenceCategoryType {
    
    /// <remarks/>
    settled,
    
    /// <remarks/>
    annual,
    
    /// <remarks/>
    shortTerm,
    
    /// <remarks/>
    crossBorder,
    
    /// <remarks/>
    othersNotSwiss,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
public enum SkillType {
    
    /// <remarks/>
    mostDemanding,
    
    /// <remarks/>
    independent,
    
    /// <remarks/>
    professional,
    
    /// <remarks/>
    simple,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
public enum PositionType {
    
    /// <remarks/>
    topManagement,
    
    /// <remarks/>
    middleManagement,
    
    /// <remarks/>
    lowerManagement,
    
    /// <remarks/>
    lowestManagement,
    
    /// <remarks/>
    noManagement,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
public enum WageFormType {
    
    /// <remarks/>
    monthlyWage,
    
    /// <remarks/>
    hourlyWage,
    
    /// <remarks/>
    pieceWage,
}
