using System.Xml.Serialization;


/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration", IncludeInSchema=false)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
public enum ItemChoiceType1 {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("AHV-AVS-Number")]
    AHVAVSNumber,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("SV-AS-AHV-AVS-Number")]
    SVASAHVAVSNumber,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("SV-AS-Number")]
    SVASNumber,
    
    /// <remarks/>
    unknown,
}
