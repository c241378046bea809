using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
public enum CantonType {
    
    /// <remarks/>
    AG,
    
    /// <remarks/>
    AI,
    
    /// <remarks/>
    AR,
    
    /// <remarks/>
    BE,
    
    /// <remarks/>
    BL,
    
    /// <remarks/>
    BS,
    
    /// <remarks/>
    FR,
    
    /// <remarks/>
    GE,
    
    /// <remarks/>
    GL,
    
    /// <remarks/>
    GR,
    
    /// <remarks/>
    JU,
    
    /// <remarks/>
    LU,
    
    /// <remarks/>
    NE,
    
    /// <remarks/>
    NW,
    
    /// <remarks/>
    OW,
    
    /// <remarks/>
    SG,
    
    /// <remarks/>
    SH,
    
    /// <remarks/>
    SO,
    
    /// <remarks/>
    SZ,
    
    /// <remarks/>
    TG,
    
    /// <remarks/>
    TI,
    
    /// <remarks/>
    UR,
    
    /// <remarks/>
    VD,
    
    /// <remarks/>
    VS,
    
    /// <remarks/>
    ZG,
    
    /// <remarks/>
    ZH,
    
    /// <remarks/>
    EX,
}
