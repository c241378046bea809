using System.Xml.Serialization;


/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
public enum EmploymentContractType {
    
    /// <remarks/>
    indefiniteSalaryMth,
    
    /// <remarks/>
    indefiniteSalaryMthAWT,
    
    /// <remarks/>
    indefiniteSalaryHrs,
    
    /// <remarks/>
    fixedSalaryMth,
    
    /// <remarks/>
    fixedSalaryHrs,
    
    /// <remarks/>
    apprentice,
}
