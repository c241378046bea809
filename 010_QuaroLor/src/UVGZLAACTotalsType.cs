using System.Xml.Serialization;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System;

[GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[SerializableAttribute()]
[DebuggerStepThroughAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(TypeName="UVGZ-LAAC-TotalsType", Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
public class UVGZLAACTotalsType : object, INotifyPropertyChanged {
    
    private GenericCategoryTotalType[] uVGZLAACCategoryTotalsField;
    
    private decimal uVGZLAACMasterTotalField;
    
    private string institutionIDRefField;
    
    private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
    
    [XmlArrayAttribute("UVGZ-LAAC-CategoryTotals", Order=0)]
    [XmlArrayItemAttribute("UVGZ-LAAC-CategoryTotal", IsNullable=false)]
    public GenericCategoryTotalType[] UVGZLAACCategoryTotals {
        get {
            return this.uVGZLAACCategoryTotalsField;
        }
        set {
            this.uVGZLAACCategoryTotalsField = value;
            this.RaisePropertyChanged("UVGZLAACCategoryTotals");
        }
    }
    
    [XmlElementAttribute("UVGZ-LAAC-MasterTotal", Order=1)]
    public decimal UVGZLAACMasterTotal {
        get {
            return this.uVGZLAACMasterTotalField;
        }
        set {
            this.uVGZLAACMasterTotalField = value;
            this.RaisePropertyChanged("UVGZLAACMasterTotal");
        }
    }
    
    [XmlAttributeAttribute()]
    public string institutionIDRef {
        get {
            return this.institutionIDRefField;
        }
        set {
            this.institutionIDRefField = value;
            this.RaisePropertyChanged("institutionIDRef");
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
