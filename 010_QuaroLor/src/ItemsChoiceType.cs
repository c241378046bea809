using System.Xml.Serialization;


/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration", IncludeInSchema=false)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
public enum ItemsChoiceType {
    
    /// <remarks/>
    EmployeeContribution,
    
    /// <remarks/>
    EmployerContribution,
    
    /// <remarks/>
    Missing,
    
    /// <remarks/>
    NoContributionsAvailable,
    
    /// <remarks/>
    ThirdPartyContribution,
    
    /// <remarks/>
    Unknown,
    
    /// <remarks/>
    ValidAsOf,
}
