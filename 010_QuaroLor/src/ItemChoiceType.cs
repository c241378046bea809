using System.Xml.Serialization;


/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer", IncludeInSchema=false)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
public enum ItemChoiceType {
    
    /// <remarks/>
    ExpectMoreParts,
    
    /// <remarks/>
    LastPart,
}
