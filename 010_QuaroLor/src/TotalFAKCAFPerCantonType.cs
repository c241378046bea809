using System.Xml.Serialization;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System;

[GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
[SerializableAttribute()]
[DebuggerStepThroughAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(TypeName="Total-FAK-CAF-PerCantonType", Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
public class TotalFAKCAFPerCantonType : object, INotifyPropertyChanged {
    
    private decimal totalFAKCAFContributorySalaryField;
    
    private decimal totalFAKCAFFamilyIncomeSupplementField;
    
    private bool totalFAKCAFFamilyIncomeSupplementFieldSpecified;
    
    private CantonType cantonField;
    
    private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
    
    [XmlElementAttribute("Total-FAK-CAF-ContributorySalary", Order=0)]
    public decimal TotalFAKCAFContributorySalary {
        get {
            return this.totalFAKCAFContributorySalaryField;
        }
        set {
            this.totalFAKCAFContributorySalaryField = value;
            this.RaisePropertyChanged("TotalFAKCAFContributorySalary");
        }
    }
    
    [XmlElementAttribute("Total-FAK-CAF-FamilyIncomeSupplement", Order=1)]
    public decimal TotalFAKCAFFamilyIncomeSupplement {
        get {
            return this.totalFAKCAFFamilyIncomeSupplementField;
        }
        set {
            this.totalFAKCAFFamilyIncomeSupplementField = value;
            this.RaisePropertyChanged("TotalFAKCAFFamilyIncomeSupplement");
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool TotalFAKCAFFamilyIncomeSupplementSpecified {
        get {
            return this.totalFAKCAFFamilyIncomeSupplementFieldSpecified;
        }
        set {
            this.totalFAKCAFFamilyIncomeSupplementFieldSpecified = value;
            this.RaisePropertyChanged("TotalFAKCAFFamilyIncomeSupplementSpecified");
        }
    }
    
    [XmlElementAttribute(Order=2)]
    public CantonType Canton {
        get {
            return this.cantonField;
        }
        set {
            this.cantonField = value;
            this.RaisePropertyChanged("Canton");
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
