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
public class GenericCategoryTotalType : object, INotifyPropertyChanged {
    
    private string categoryCodeField;
    
    private decimal femaleTotalField;
    
    private decimal maleTotalField;
    
    private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
    
    [XmlElementAttribute(DataType="NMTOKEN", Order=0)]
    public string CategoryCode {
        get {
            return this.categoryCodeField;
        }
        set {
            this.categoryCodeField = value;
            this.RaisePropertyChanged("CategoryCode");
        }
    }
    
    [XmlElementAttribute("Female-Total", Order=1)]
    public decimal FemaleTotal {
        get {
            return this.femaleTotalField;
        }
        set {
            this.femaleTotalField = value;
            this.RaisePropertyChanged("FemaleTotal");
        }
    }
    
    [XmlElementAttribute("Male-Total", Order=2)]
    public decimal MaleTotal {
        get {
            return this.maleTotalField;
        }
        set {
            this.maleTotalField = value;
            this.RaisePropertyChanged("MaleTotal");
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
