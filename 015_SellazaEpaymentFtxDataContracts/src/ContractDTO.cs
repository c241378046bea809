/*
 * Carries one contract's identity, bank data, authentication settings and last-connection status
 * as a WCF data contract that raises change notifications. Every property setter stores the value
 * and calls NotifyPropertyChanged only when it differs from the current one, so assigning an equal
 * value raises nothing. Around serialization, a pair of hooks switches the Kind of the
 * LastConnection sentinel values on write and switches it back on read. Clone builds a new
 * instance and fills it through CopyTo, which goes through the setters and so raises notifications
 * on the target. Accept dispatches only to visitors that implement IFtxDataContractVisitor.
 */
using System;
using System.Runtime.Serialization;
using Sellaza.Epayment.Common.DataContracts;

namespace Sellaza.Epayment.Ftx.DataContracts
{
	[DataContract]
    [KnownType(typeof(ContractDetailDTO))]
    public class ContractDTO : DataContractBase
    {
        private Guid id;
		[DataMember(IsRequired = true)]
		public Guid Id { get { return id; } set { if (id != value) { id = value; NotifyPropertyChanged("Id"); } } }

        private string number;
        [DataMember(IsRequired = true)]
        public string Number { get { return number; } set { if (number != value) { number = value; NotifyPropertyChanged("Number"); } } }

        private string description;
        [DataMember(IsRequired = false)]
        public string Description { get { return description; } set { if (description != value) { description = value; NotifyPropertyChanged("Description"); } } }

        private ContractTypeDTO type;
		[DataMember(IsRequired = true)]
		public ContractTypeDTO Type { get { return type; } set { if (type != value) { type = value; NotifyPropertyChanged("Type"); } } }

        private AuthenticationMethodDTO authMethod;
        [DataMember(IsRequired = true)]
        public AuthenticationMethodDTO AuthMethod { get { return authMethod; } set { if (authMethod != value) { authMethod = value; NotifyPropertyChanged("AuthMethod"); } } }

        private HardwareTokenDTO hardwareToken;
        [DataMember(IsRequired = false)]
        public HardwareTokenDTO HardwareToken { get { return hardwareToken; } set { if (hardwareToken != value) { hardwareToken = value; NotifyPropertyChanged("HardwareToken"); } } }

        private InitStateDTO initState;
        [DataMember(IsRequired = true)]
        public InitStateDTO InitState { get { return initState; } set { if (initState != value) { initState = value; NotifyPropertyChanged("InitState"); } } }

        private string bankId;
        [DataMember(IsRequired = true)]
        public string BankId { get { return bankId; } set { if (bankId != value) { bankId = value; NotifyPropertyChanged("BankId"); } } }

        private string bankName;
        [DataMember(IsRequired = true)]
        public string BankName { get { return bankName; } set { if (bankName != value) { bankName = value; NotifyPropertyChanged("BankName"); } } }

        private string bankOrt;
        [DataMember(IsRequired = true)]
        public string BankOrt { get { return bankOrt; } set { if (bankOrt != value) { bankOrt = value; NotifyPropertyChanged("BankOrt"); } } }

        private DateTime lastConnection;
        [DataMember(IsRequired = false)]
        public DateTime LastConnection { get { return lastConnection; } set { if (lastConnection != value) { lastConnection = value; NotifyPropertyChanged("LastConnection"); } } }

        private string lastMessage;
        [DataMember(IsRequired = false)]
        public string LastMessage { get { return lastMessage; } set { if (lastMessage != value) { lastMessage = value; NotifyPropertyChanged("LastMessage"); } } }

        private bool lastMessageRead;
        [DataMember(IsRequired = false)]
        public bool LastMessageRead { get { return lastMessageRead; } set { if (lastMessageRead != value) { lastMessageRead = value; NotifyPropertyChanged("LastMessageRead"); } } }

        private bool needsTrustedClient;
        [DataMember(IsRequired = false)]
        public bool NeedsTrustedClient { get { return needsTrustedClient; } set { if (needsTrustedClient != value) { needsTrustedClient = value; NotifyPropertyChanged("NeedsTrustedClient"); } } } 

        private bool needsLocalFtx;
        [DataMember(IsRequired = false)]
        public bool NeedsLocalFtx { get { return needsLocalFtx; } set { if (needsLocalFtx != value) { needsLocalFtx = value; NotifyPropertyChanged("NeedsLocalFtx"); } } }

        [OnSerializing]
        public void OnSerializing(StreamingContext context)
        {
            // DateTime equality compares ticks only, so a zero-tick or maximum-tick value of any
            // Kind matches here and is replaced by the same ticks with Kind Local. The field is
            // written directly, bypassing the setter, so no PropertyChanged fires, and the live
            // object keeps the Local value after serialization. Ordinary dates pass through
            // untouched.
            if (lastConnection == DateTime.MinValue)
            {
                lastConnection = new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Local);
            }
            else if (lastConnection == DateTime.MaxValue)
            {
                lastConnection = new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Local);
            }
        }

        [OnDeserialized]
        public void OnDeserializing(StreamingContext context)
        {
            // Because of the OnDeserialized attribute, this runs after all members have been read.
            // It reverses the write-time hook: a zero-tick or maximum-tick value, which compares
            // equal whatever its Kind, is reset to DateTime.MinValue or DateTime.MaxValue, both of
            // Kind Unspecified. For example, MinValue read back with Kind Local leaves here with
            // Kind Unspecified.
            if (lastConnection == new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Local))
            {
                lastConnection = DateTime.MinValue;
            }
            else if (lastConnection == new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Local))
            {
                lastConnection = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Virtual so a derived type can return its own kind; this version always returns a plain
        /// ContractDTO.
        /// </summary>
        public virtual ContractDTO Clone()
        {
            var tgt = new ContractDTO();
            CopyTo(tgt);
            return tgt;
        }

        public void CopyTo(ContractDTO tgt)
        {
            // AuthMethod and HardwareToken get their own clones, with null staying null; every
            // other member, including Type and InitState, is assigned as it is.
            tgt.Id = Id;
            tgt.AuthMethod = AuthMethod == null ? null : AuthMethod.Clone();
            tgt.InitState = InitState;
            tgt.BankId = BankId;
            tgt.BankName = BankName;
            tgt.BankOrt = BankOrt;
            tgt.Description = Description;
            tgt.HardwareToken = HardwareToken == null ? null : HardwareToken.Clone();
            tgt.LastConnection = LastConnection;
            tgt.LastMessage = LastMessage;
            tgt.LastMessageRead = LastMessageRead;
            tgt.Number = Number;
            tgt.Type = Type;
            tgt.NeedsTrustedClient = NeedsTrustedClient;
            tgt.NeedsLocalFtx = NeedsLocalFtx;
        }

        public override void Accept(IDataContractBaseVisitor visitor, object[] args = null)
        {
            // Only visitors that also implement IFtxDataContractVisitor are accepted; any other
            // type raises a general Exception naming both types, and args is not used.
            var v = visitor as IFtxDataContractVisitor;
            if (v != null)
                v.VisitContract(this);
            else
                throw new Exception(
                    $"The visitor does not have the correct type. Found[{visitor.GetType().Name}], Expected{typeof(IFtxDataContractVisitor).Name}]");

        }
	}
}
