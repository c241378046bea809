namespace Brirelio {


	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1"), 
		System.SerializableAttribute(), 
		System.Diagnostics.DebuggerStepThroughAttribute(), 
		System.ComponentModel.DesignerCategoryAttribute("code"), 
		System.Xml.Serialization.XmlTypeAttribute(TypeName="UVG-LAA-TotalsType", Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
	public class UVGLAATotalsType : object, System.ComponentModel.INotifyPropertyChanged {
		
		private UVGLAABranchTotalType[] uVGLAABranchTotalsField;
		
		private decimal uVGLAAMasterTotalField;
		
		private string numberOfFemalePersonsField;
		
		private string numberOfMalePersonsField;
		
		private string institutionIDRefField;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlArrayAttribute("UVG-LAA-BranchTotals", Order=0)]
		[System.Xml.Serialization.XmlArrayItemAttribute("UVG-LAA-BranchTotal", IsNullable=false)]
		public UVGLAABranchTotalType[] UVGLAABranchTotals {
			get {
				return this.uVGLAABranchTotalsField;
			}
			set {
				this.uVGLAABranchTotalsField = value;
				this.RaisePropertyChanged("UVGLAABranchTotals");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("UVG-LAA-MasterTotal", Order=1)]
		public decimal UVGLAAMasterTotal {
			get {
				return this.uVGLAAMasterTotalField;
			}
			set {
				this.uVGLAAMasterTotalField = value;
				this.RaisePropertyChanged("UVGLAAMasterTotal");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger", Order=2)]
		public string NumberOfFemalePersons {
			get {
				return this.numberOfFemalePersonsField;
			}
			set {
				this.numberOfFemalePersonsField = value;
				this.RaisePropertyChanged("NumberOfFemalePersons");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger", Order=3)]
		public string NumberOfMalePersons {
			get {
				return this.numberOfMalePersonsField;
			}
			set {
				this.numberOfMalePersonsField = value;
				this.RaisePropertyChanged("NumberOfMalePersons");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string institutionIDRef {
			get {
				return this.institutionIDRefField;
			}
			set {
				this.institutionIDRefField = value;
				this.RaisePropertyChanged("institutionIDRef");
			}
		}
		
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
		/// <remarks/>
		protected void RaisePropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if ((propertyChanged != null)) {
				propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1"), 
		System.SerializableAttribute(), 
		System.Diagnostics.DebuggerStepThroughAttribute(), 
		System.ComponentModel.DesignerCategoryAttribute("code"), 
		System.Xml.Serialization.XmlTypeAttribute(TypeName="AHV-AVS-TotalsType", Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
	public class AHVAVSTotalsType : object, System.ComponentModel.INotifyPropertyChanged {
		
		private decimal totalAHVAVSIncomesField;
		
		private decimal totalAHVAVSOpenField;
		
		private decimal totalALVACIncomesField;
		
		private decimal totalALVZACSIncomesField;
		
		private decimal totalALVACOpenField;
		
		private decimal totalFLGLFAIncomesField;
		
		private bool totalFLGLFAIncomesFieldSpecified;
		
		private string institutionIDRefField;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Total-AHV-AVS-Incomes", Order=0)]
		public decimal TotalAHVAVSIncomes {
			get {
				return this.totalAHVAVSIncomesField;
			}
			set {
				this.totalAHVAVSIncomesField = value;
				this.RaisePropertyChanged("TotalAHVAVSIncomes");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Total-AHV-AVS-Open", Order=1)]
		public decimal TotalAHVAVSOpen {
			get {
				return this.totalAHVAVSOpenField;
			}
			set {
				this.totalAHVAVSOpenField = value;
				this.RaisePropertyChanged("TotalAHVAVSOpen");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Total-ALV-AC-Incomes", Order=2)]
		public decimal TotalALVACIncomes {
			get {
				return this.totalALVACIncomesField;
			}
			set {
				this.totalALVACIncomesField = value;
				this.RaisePropertyChanged("TotalALVACIncomes");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Total-ALVZ-ACS-Incomes", Order=3)]
		public decimal TotalALVZACSIncomes {
			get {
				return this.totalALVZACSIncomesField;
			}
			set {
				this.totalALVZACSIncomesField = value;
				this.RaisePropertyChanged("TotalALVZACSIncomes");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Total-ALV-AC-Open", Order=4)]
		public decimal TotalALVACOpen {
			get {
				return this.totalALVACOpenField;
			}
			set {
				this.totalALVACOpenField = value;
				this.RaisePropertyChanged("TotalALVACOpen");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Total-FLG-LFA-Incomes", Order=5)]
		public decimal TotalFLGLFAIncomes {
			get {
				return this.totalFLGLFAIncomesField;
			}
			set {
				this.totalFLGLFAIncomesField = value;
				this.RaisePropertyChanged("TotalFLGLFAIncomes");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool TotalFLGLFAIncomesSpecified {
			get {
				return this.totalFLGLFAIncomesFieldSpecified;
			}
			set {
				this.totalFLGLFAIncomesFieldSpecified = value;
				this.RaisePropertyChanged("TotalFLGLFAIncomesSpecified");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string institutionIDRef {
			get {
				return this.institutionIDRefField;
			}
			set {
				this.institutionIDRefField = value;
				this.RaisePropertyChanged("institutionIDRef");
			}
		}
		
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
		/// <remarks/>
		protected void RaisePropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if ((propertyChanged != null)) {
				propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1"), 
		System.SerializableAttribute(), 
		System.Diagnostics.DebuggerStepThroughAttribute(), 
		System.ComponentModel.DesignerCategoryAttribute("code"), 
		System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
	public class SalaryTotalsType : object, System.ComponentModel.INotifyPropertyChanged {
		
		private AHVAVSTotalsType[] aHVAVSTotalsField;
		
		private UVGLAATotalsType[] uVGLAATotalsField;
		
		private UVGZLAACTotalsType[] uVGZLAACTotalsField;
		
		private KTGAMCTotalsType[] kTGAMCTotalsField;
		
		private FAKCAFTotalsType[] fAKCAFTotalsField;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("AHV-AVS-Totals", Order=0)]
		public AHVAVSTotalsType[] AHVAVSTotals {
			get {
				return this.aHVAVSTotalsField;
			}
			set {
				this.aHVAVSTotalsField = value;
				this.RaisePropertyChanged("AHVAVSTotals");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("UVG-LAA-Totals", Order=1)]
		public UVGLAATotalsType[] UVGLAATotals {
			get {
				return this.uVGLAATotalsField;
			}
			set {
				this.uVGLAATotalsField = value;
				this.RaisePropertyChanged("UVGLAATotals");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("UVGZ-LAAC-Totals", Order=2)]
		public UVGZLAACTotalsType[] UVGZLAACTotals {
			get {
				return this.uVGZLAACTotalsField;
			}
			set {
				this.uVGZLAACTotalsField = value;
				this.RaisePropertyChanged("UVGZLAACTotals");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("KTG-AMC-Totals", Order=3)]
		public KTGAMCTotalsType[] KTGAMCTotals {
			get {
				return this.kTGAMCTotalsField;
			}
			set {
				this.kTGAMCTotalsField = value;
				this.RaisePropertyChanged("KTGAMCTotals");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("FAK-CAF-Totals", Order=4)]
		public FAKCAFTotalsType[] FAKCAFTotals {
			get {
				return this.fAKCAFTotalsField;
			}
			set {
				this.fAKCAFTotalsField = value;
				this.RaisePropertyChanged("FAKCAFTotals");
			}
		}
		
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
		/// <remarks/>
		protected void RaisePropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if ((propertyChanged != null)) {
				propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1"), 
		System.SerializableAttribute(), 
		System.Diagnostics.DebuggerStepThroughAttribute(), 
		System.ComponentModel.DesignerCategoryAttribute("code"), 
		System.Xml.Serialization.XmlTypeAttribute(TypeName="FAK-CAF-CustomerIdentificationType", Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
	public class FAKCAFCustomerIdentificationType : object, System.ComponentModel.INotifyPropertyChanged {
		
		private string fAKCAFBranchNumberField;
		
		private string fAKCAFCustomerNumberField;
		
		private string fAKCAFSubNumberField;
		
		private string commentsField;
		
		private string institutionIDField;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("FAK-CAF-BranchNumber", Order=0)]
		public string FAKCAFBranchNumber {
			get {
				return this.fAKCAFBranchNumberField;
			}
			set {
				this.fAKCAFBranchNumberField = value;
				this.RaisePropertyChanged("FAKCAFBranchNumber");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("FAK-CAF-CustomerNumber", Order=1)]
		public string FAKCAFCustomerNumber {
			get {
				return this.fAKCAFCustomerNumberField;
			}
			set {
				this.fAKCAFCustomerNumberField = value;
				this.RaisePropertyChanged("FAKCAFCustomerNumber");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("FAK-CAF-SubNumber", DataType="NMTOKEN", Order=2)]
		public string FAKCAFSubNumber {
			get {
				return this.fAKCAFSubNumberField;
			}
			set {
				this.fAKCAFSubNumberField = value;
				this.RaisePropertyChanged("FAKCAFSubNumber");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute(Order=3)]
		public string Comments {
			get {
				return this.commentsField;
			}
			set {
				this.commentsField = value;
				this.RaisePropertyChanged("Comments");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string institutionID {
			get {
				return this.institutionIDField;
			}
			set {
				this.institutionIDField = value;
				this.RaisePropertyChanged("institutionID");
			}
		}
		
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
		/// <remarks/>
		protected void RaisePropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if ((propertyChanged != null)) {
				propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1"), 
		System.SerializableAttribute(), 
		System.Diagnostics.DebuggerStepThroughAttribute(), 
		System.ComponentModel.DesignerCategoryAttribute("code"), 
		System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
	public class SuvaCustomerIdentityType : object, System.ComponentModel.INotifyPropertyChanged {
		
		private string suvaCustomerNumberField;
		
		private string suvaSubNumberField;
		
		private string commentsField;
		
		private string institutionIDField;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute(DataType="NMTOKEN", Order=0)]
		public string SuvaCustomerNumber {
			get {
				return this.suvaCustomerNumberField;
			}
			set {
				this.suvaCustomerNumberField = value;
				this.RaisePropertyChanged("SuvaCustomerNumber");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute(DataType="NMTOKEN", Order=1)]
		public string SuvaSubNumber {
			get {
				return this.suvaSubNumberField;
			}
			set {
				this.suvaSubNumberField = value;
				this.RaisePropertyChanged("SuvaSubNumber");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute(Order=2)]
		public string Comments {
			get {
				return this.commentsField;
			}
			set {
				this.commentsField = value;
				this.RaisePropertyChanged("Comments");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string institutionID {
			get {
				return this.institutionIDField;
			}
			set {
				this.institutionIDField = value;
				this.RaisePropertyChanged("institutionID");
			}
		}
		
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
		/// <remarks/>
		protected void RaisePropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if ((propertyChanged != null)) {
				propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1"), 
		System.SerializableAttribute(), 
		System.Diagnostics.DebuggerStepThroughAttribute(), 
		System.ComponentModel.DesignerCategoryAttribute("code"), 
		System.Xml.Serialization.XmlTypeAttribute(TypeName="AHV-AVS-CustomerIdentificationType", Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
	public class AHVAVSCustomerIdentificationType : object, System.ComponentModel.INotifyPropertyChanged {
		
		private string aKCCBranchNumberField;
		
		private string aKCCCustomerNumberField;
		
		private string aKCCSubNumberField;
		
		private string commentsField;
		
		private string institutionIDField;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("AK-CC-BranchNumber", DataType="NMTOKEN", Order=0)]
		public string AKCCBranchNumber {
			get {
				return this.aKCCBranchNumberField;
			}
			set {
				this.aKCCBranchNumberField = value;
				this.RaisePropertyChanged("AKCCBranchNumber");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("AK-CC-CustomerNumber", Order=1)]
		public string AKCCCustomerNumber {
			get {
				return this.aKCCCustomerNumberField;
			}
			set {
				this.aKCCCustomerNumberField = value;
				this.RaisePropertyChanged("AKCCCustomerNumber");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("AK-CC-SubNumber", DataType="NMTOKEN", Order=2)]
		public string AKCCSubNumber {
			get {
				return this.aKCCSubNumberField;
			}
			set {
				this.aKCCSubNumberField = value;
				this.RaisePropertyChanged("AKCCSubNumber");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute(Order=3)]
		public string Comments {
			get {
				return this.commentsField;
			}
			set {
				this.commentsField = value;
				this.RaisePropertyChanged("Comments");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string institutionID {
			get {
				return this.institutionIDField;
			}
			set {
				this.institutionIDField = value;
				this.RaisePropertyChanged("institutionID");
			}
		}
		
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
		/// <remarks/>
		protected void RaisePropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if ((propertyChanged != null)) {
				propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.1"), 
		System.SerializableAttribute(), 
		System.Diagnostics.DebuggerStepThroughAttribute(), 
		System.ComponentModel.DesignerCategoryAttribute("code"), 
		System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
	public class CustomerIdentificationType : object, System.ComponentModel.INotifyPropertyChanged {
		
		private AHVAVSCustomerIdentificationType[] aHVAVSField;
		
		private SuvaCustomerIdentityType uVGLAASuvaField;
		
		private GenericCustomerIdentificationMultiType[] uVGLAAField;
		
		private GenericCustomerIdentificationMultiType[] uVGZLAACField;
		
		private GenericCustomerIdentificationMultiType[] kTGAMCField;
		
		private BVGLPPCustomerIdentificationMultiType[] bVGLPPField;
		
		private FAKCAFCustomerIdentificationType[] fAKCAFField;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("AHV-AVS", Order=0)]
		public AHVAVSCustomerIdentificationType[] AHVAVS {
			get {
				return this.aHVAVSField;
			}
			set {
				this.aHVAVSField = value;
				this.RaisePropertyChanged("AHVAVS");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("UVG-LAA-Suva", Order=1)]
		public SuvaCustomerIdentityType UVGLAASuva {
			get {
				return this.uVGLAASuvaField;
			}
			set {
				this.uVGLAASuvaField = value;
				this.RaisePropertyChanged("UVGLAASuva");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("UVG-LAA", Order=2)]
		public GenericCustomerIdentificationMultiType[] UVGLAA {
			get {
				return this.uVGLAAField;
			}
			set {
				this.uVGLAAField = value;
				this.RaisePropertyChanged("UVGLAA");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("UVGZ-LAAC", Order=3)]
		public GenericCustomerIdentificationMultiType[] UVGZLAAC {
			get {
				return this.uVGZLAACField;
			}
			set {
				this.uVGZLAACField = value;
				this.RaisePropertyChanged("UVGZLAAC");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("KTG-AMC", Order=4)]
		public GenericCustomerIdentificationMultiType[] KTGAMC {
			get {
				return this.kTGAMCField;
			}
			set {
				this.kTGAMCField = value;
				this.RaisePropertyChanged("KTGAMC");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("BVG-LPP", Order=5)]
		public BVGLPPCustomerIdentificationMultiType[] BVGLPP {
			get {
				return this.bVGLPPField;
			}
			set {
				this.bVGLPPField = value;
				this.RaisePropertyChanged("BVGLPP");
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("FAK-CAF", Order=6)]
		public FAKCAFCustomerIdentificationType[] FAKCAF {
			get {
				return this.fAKCAFField;
			}
			set {
				this.fAKCAFField = value;
				this.RaisePropertyChanged("FAKCAF");
			}
		}
		
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
		/// <remarks/>
		protected void RaisePropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if ((propertyChanged != null)) {
				propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
