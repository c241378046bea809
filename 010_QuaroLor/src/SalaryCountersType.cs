using System.Xml.Serialization;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System;

[GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[SerializableAttribute()]
[DebuggerStepThroughAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
public class SalaryCountersType : object, INotifyPropertyChanged {
    
    private uint numberOfAHVAVSSalaryTagsField;
    
    private bool numberOfAHVAVSSalaryTagsFieldSpecified;
    
    private uint numberOfUVGLAASalaryTagsField;
    
    private bool numberOfUVGLAASalaryTagsFieldSpecified;
    
    private uint numberOfUVGZLAACSalaryTagsField;
    
    private bool numberOfUVGZLAACSalaryTagsFieldSpecified;
    
    private uint numberOfKTGAMCSalaryTagsField;
    
    private bool numberOfKTGAMCSalaryTagsFieldSpecified;
    
    private uint numberOfBVGLPPSalaryTagsField;
    
    private bool numberOfBVGLPPSalaryTagsFieldSpecified;
    
    private uint numberOfFAKCAFSalaryTagsField;
    
    private bool numberOfFAKCAFSalaryTagsFieldSpecified;
    
    private uint numberOfTaxAnnuityTagsField;
    
    private bool numberOfTaxAnnuityTagsFieldSpecified;
    
    private uint numberOfTaxSalaryTagsField;
    
    private bool numberOfTaxSalaryTagsFieldSpecified;
    
    private uint numberOfStatisticSalaryTagsField;
    
    private bool numberOfStatisticSalaryTagsFieldSpecified;
    
    private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
    
    [XmlElementAttribute("NumberOf-AHV-AVS-Salary-Tags", Order=0)]
    public uint NumberOfAHVAVSSalaryTags {
        get {
            return this.numberOfAHVAVSSalaryTagsField;
        }
        set {
            this.numberOfAHVAVSSalaryTagsField = value;
            this.RaisePropertyChanged("NumberOfAHVAVSSalaryTags");
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool NumberOfAHVAVSSalaryTagsSpecified {
        get {
            return this.numberOfAHVAVSSalaryTagsFieldSpecified;
        }
        set {
            this.numberOfAHVAVSSalaryTagsFieldSpecified = value;
            this.RaisePropertyChanged("NumberOfAHVAVSSalaryTagsSpecified");
        }
    }
    
    [XmlElementAttribute("NumberOf-UVG-LAA-Salary-Tags", Order=1)]
    public uint NumberOfUVGLAASalaryTags {
        get {
            return this.numberOfUVGLAASalaryTagsField;
        }
        set {
            this.numberOfUVGLAASalaryTagsField = value;
            this.RaisePropertyChanged("NumberOfUVGLAASalaryTags");
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool NumberOfUVGLAASalaryTagsSpecified {
        get {
            return this.numberOfUVGLAASalaryTagsFieldSpecified;
        }
        set {
            this.numberOfUVGLAASalaryTagsFieldSpecified = value;
            this.RaisePropertyChanged("NumberOfUVGLAASalaryTagsSpecified");
        }
    }
    
    [XmlElementAttribute("NumberOf-UVGZ-LAAC-Salary-Tags", Order=2)]
    public uint NumberOfUVGZLAACSalaryTags {
        get {
            return this.numberOfUVGZLAACSalaryTagsField;
        }
        set {
            this.numberOfUVGZLAACSalaryTagsField = value;
            this.RaisePropertyChanged("NumberOfUVGZLAACSalaryTags");
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool NumberOfUVGZLAACSalaryTagsSpecified {
        get {
            return this.numberOfUVGZLAACSalaryTagsFieldSpecified;
        }
        set {
            this.numberOfUVGZLAACSalaryTagsFieldSpecified = value;
            this.RaisePropertyChanged("NumberOfUVGZLAACSalaryTagsSpecified");
        }
    }
    
    [XmlElementAttribute("NumberOf-KTG-AMC-Salary-Tags", Order=3)]
    public uint NumberOfKTGAMCSalaryTags {
        get {
            return this.numberOfKTGAMCSalaryTagsField;
        }
        set {
            this.numberOfKTGAMCSalaryTagsField = value;
            this.RaisePropertyChanged("NumberOfKTGAMCSalaryTags");
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool NumberOfKTGAMCSalaryTagsSpecified {
        get {
            return this.numberOfKTGAMCSalaryTagsFieldSpecified;
        }
        set {
            this.numberOfKTGAMCSalaryTagsFieldSpecified = value;
            this.RaisePropertyChanged("NumberOfKTGAMCSalaryTagsSpecified");
        }
    }
    
    [XmlElementAttribute("NumberOf-BVG-LPP-Salary-Tags", Order=4)]
    public uint NumberOfBVGLPPSalaryTags {
        get {
            return this.numberOfBVGLPPSalaryTagsField;
        }
        set {
            this.numberOfBVGLPPSalaryTagsField = value;
            this.RaisePropertyChanged("NumberOfBVGLPPSalaryTags");
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool NumberOfBVGLPPSalaryTagsSpecified {
        get {
            return this.numberOfBVGLPPSalaryTagsFieldSpecified;
        }
        set {
            this.numberOfBVGLPPSalaryTagsFieldSpecified = value;
            this.RaisePropertyChanged("NumberOfBVGLPPSalaryTagsSpecified");
        }
    }
    
    [XmlElementAttribute("NumberOf-FAK-CAF-Salary-Tags", Order=5)]
    public uint NumberOfFAKCAFSalaryTags {
        get {
            return this.numberOfFAKCAFSalaryTagsField;
        }
        set {
            this.numberOfFAKCAFSalaryTagsField = value;
            this.RaisePropertyChanged("NumberOfFAKCAFSalaryTags");
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool NumberOfFAKCAFSalaryTagsSpecified {
        get {
            return this.numberOfFAKCAFSalaryTagsFieldSpecified;
        }
        set {
            this.numberOfFAKCAFSalaryTagsFieldSpecified = value;
            this.RaisePropertyChanged("NumberOfFAKCAFSalaryTagsSpecified");
        }
    }
    
    [XmlElementAttribute("NumberOf-TaxAnnuity-Tags", Order=6)]
    public uint NumberOfTaxAnnuityTags {
        get {
            return this.numberOfTaxAnnuityTagsField;
        }
        set {
            this.numberOfTaxAnnuityTagsField = value;
            this.RaisePropertyChanged("NumberOfTaxAnnuityTags");
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool NumberOfTaxAnnuityTagsSpecified {
        get {
            return this.numberOfTaxAnnuityTagsFieldSpecified;
        }
        set {
            this.numberOfTaxAnnuityTagsFieldSpecified = value;
            this.RaisePropertyChanged("NumberOfTaxAnnuityTagsSpecified");
        }
    }
    
    [XmlElementAttribute("NumberOf-TaxSalary-Tags", Order=7)]
    public uint NumberOfTaxSalaryTags {
        get {
            return this.numberOfTaxSalaryTagsField;
        }
        set {
            this.numberOfTaxSalaryTagsField = value;
            this.RaisePropertyChanged("NumberOfTaxSalaryTags");
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool NumberOfTaxSalaryTagsSpecified {
        get {
            return this.numberOfTaxSalaryTagsFieldSpecified;
        }
        set {
            this.numberOfTaxSalaryTagsFieldSpecified = value;
            this.RaisePropertyChanged("NumberOfTaxSalaryTagsSpecified");
        }
    }
    
    [XmlElementAttribute("NumberOf-StatisticSalary-Tags", Order=8)]
    public uint NumberOfStatisticSalaryTags {
        get {
            return this.numberOfStatisticSalaryTagsField;
        }
        set {
            this.numberOfStatisticSalaryTagsField = value;
            this.RaisePropertyChanged("NumberOfStatisticSalaryTags");
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool NumberOfStatisticSalaryTagsSpecified {
        get {
            return this.numberOfStatisticSalaryTagsFieldSpecified;
        }
        set {
            this.numberOfStatisticSalaryTagsFieldSpecified = value;
            this.RaisePropertyChanged("NumberOfStatisticSalaryTagsSpecified");
        }
    }
    
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
        add {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
            System.ComponentModel.PropertyChangedEventHandler propertyChanged3 = this.propertyChanged;
            do {
                propertyChanged2 = propertyChanged3;
                System.ComponentModel.PropertyChangedEventHandler propertyChanged4 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(propertyChanged2, value)));
                propertyChanged3 = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, propertyChanged4, propertyChanged2);
            }
            while ((propertyChanged3 != propertyChanged2));
        }
        remove {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
            System.ComponentModel.PropertyChangedEventHandler propertyChanged3 = this.propertyChanged;
            do {
                propertyChanged2 = propertyChanged3;
                System.ComponentModel.PropertyChangedEventHandler propertyChanged4 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(propertyChanged2, value)));
                propertyChanged3 = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, propertyChanged4, propertyChanged2);
            }
            while ((propertyChanged3 != propertyChanged2));
        }
    }
    
    protected void RaisePropertyChanged(string propertyName) {
        System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChanged;
        if ((propertyChanged != null)) {
            propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
