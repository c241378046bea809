using System.Xml.Serialization;


/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
public enum DegreeOfRelationshipType {
    
    /// <remarks/>
    unknown,
    
    /// <remarks/>
    unrelated,
    
    /// <remarks/>
    OwnerWife,
    
    /// <remarks/>
    OwnerHusband,
    
    /// <remarks/>
    OwnerBloodRelation,
    
    /// <remarks/>
    OwnerSiblings,
    
    /// <remarks/>
    OwnerAdoptedChild,
    
    /// <remarks/>
    OwnerFosterChild,
}
