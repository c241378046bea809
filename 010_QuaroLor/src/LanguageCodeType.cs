using System.Xml.Serialization;


/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
public enum LanguageCodeType {
    
    /// <remarks/>
    de,
    
    /// <remarks/>
    fr,
    
    /// <remarks/>
    it,
    
    /// <remarks/>
    en,
}
