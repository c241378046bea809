using System.Xml.Serialization;


/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[System.SerializableAttribute()]
public enum FaultCodeType {
    
    /// <remarks/>
    NOT_accepted,
    
    /// <remarks/>
    NOT_plausible,
    
    /// <remarks/>
    NOT_valid,
}
