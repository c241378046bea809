using System.Xml.Serialization;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System;

[GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[SerializableAttribute()]
[DebuggerStepThroughAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(TypeName="UVG-LAA-BranchTotalType", Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
public class UVGLAABranchTotalType : object, INotifyPropertyChanged {
    
    private string branchIdentifierField;
    
    private UVGLAAGenericTotalType femaleTotalsField;
    
    private UVGLAAGenericTotalType maleTotalsField;
    
    private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
    
    [XmlElementAttribute(DataType="NMTOKEN", Order=0)]
    public string BranchIdentifier {
        get {
            return this.branchIdentifierField;
        }
        set {
            this.branchIdentifierField = value;
            this.RaisePropertyChanged("BranchIdentifier");
        }
    }
    
    [XmlElementAttribute("Female-Totals", Order=1)]
    public UVGLAAGenericTotalType FemaleTotals {
        get {
            return this.femaleTotalsField;
        }
        set {
            this.femaleTotalsField = value;
            this.RaisePropertyChanged("FemaleTotals");
        }
    }
    
    [XmlElementAttribute("Male-Totals", Order=2)]
    public UVGLAAGenericTotalType MaleTotals {
        get {
            return this.maleTotalsField;
        }
        set {
            this.maleTotalsField = value;
            this.RaisePropertyChanged("MaleTotals");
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
