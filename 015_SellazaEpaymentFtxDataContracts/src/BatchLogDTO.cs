/*
 * Carries one batch run as a data contract: ids, creation and modification times, nullable start
 * and finish times, an execution state, a callback address and a log reference. Setters notify
 * through the base class only on a real change. Serialization hooks replace DateTime minimum and
 * maximum values with UTC-kinded copies before writing and restore them after reading. Accept
 * hands the object to a visitor that must implement IFtxDataContractVisitor, and Clone copies
 * through CopyTo.
 */
using System;
using System.Runtime.Serialization;
using Sellaza.Epayment.Common.DataContracts;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    [DataContract()]
    public class BatchLogDTO : DataContractBase
    {

        #region Properties

        private Guid id;
        [DataMember( IsRequired = true )]
        public Guid Id 
        {
            get { return this.id; }
            set 
            {
                if ( this.id != value )
                {
                    this.id = value;
                    NotifyPropertyChanged( "Id" );
                }
            }
        }

        private DateTime createdAt;
        [DataMember( IsRequired = true )]
        public DateTime CreatedAt 
        {
            get { return this.createdAt; }
            set 
            {
                if ( this.createdAt != value )
                {
                    this.createdAt = value;
                    NotifyPropertyChanged( "CreatedAt" );
                }
            }
        }

        private DateTime modifiedAt;
        [DataMember( IsRequired = true )]
        public DateTime ModifiedAt 
        {
            get { return this.modifiedAt; }
            set 
            {
                if ( this.modifiedAt != value )
                {
                    this.modifiedAt = value;
                    NotifyPropertyChanged( "ModifiedAt" );
                }
            }
        }

        private Guid contractId;
        [DataMember( IsRequired = true )]
        public Guid ContractId 
        {
            get { return this.contractId; }
            set 
            {
                if ( this.contractId != value )
                {
                    this.contractId = value;
                    NotifyPropertyChanged( "ContractId" );
                }
            }
        }

        /// <summary>
        /// Nullable: a null value passes both serialization hooks unchanged, because comparing null
        /// with a DateTime yields false.
        /// </summary>
        private DateTime? startedAt;
        [DataMember( IsRequired = true )]
        public DateTime? StartedAt 
        {
            get { return this.startedAt; }
            set 
            {
                if ( this.startedAt != value )
                {
                    this.startedAt = value;
                    NotifyPropertyChanged( "StartedAt" );
                }
            }
        }

        private DateTime? finishedAt;
        [DataMember( IsRequired = true )]
        public DateTime? FinishedAt 
        {
            get { return this.finishedAt; }
            set 
            {
                if ( this.finishedAt != value )
                {
                    this.finishedAt = value;
                    NotifyPropertyChanged( "FinishedAt" );
                }
            }
        }

        private ExecStateDTO state;
        [DataMember( IsRequired = true )]
        public ExecStateDTO State 
        {
            get { return this.state; }
            set 
            {
                if ( this.state != value )
                {
                    this.state = value;
                    NotifyPropertyChanged( "State" );
                }
            }
        }

        private string callbackUrl;
        [DataMember( IsRequired = true )]
        public string CallbackUrl 
        {
            get { return this.callbackUrl; }
            set 
            {
                if ( this.callbackUrl != value )
                {
                    this.callbackUrl = value;
                    NotifyPropertyChanged( "CallbackUrl" );
                }
            }
        }

        private Guid logId;
        /// <summary>
        /// This is the only member here that may be missing from the input; if it is missing, the
        /// field stays at its default value.
        /// </summary>
        [DataMember( IsRequired = false )]
        public Guid LogId 
        {
            get { return this.logId; }
            set 
            {
                if ( this.logId != value )
                {
                    this.logId = value;
                    NotifyPropertyChanged( "LogId" );
                }
            }
        }
        
        #endregion


        #region Serialization

        /// <summary>
        /// Runs just before the object is written. DateTime == compares ticks only, so a minimum or
        /// maximum of any Kind matches and is replaced by the same ticks with Kind Utc. This keeps
        /// the serializer from shifting an extreme value by a local time-zone offset, which would
        /// fall outside DateTime's range. Example: CreatedAt with 0 ticks and Kind Unspecified
        /// becomes 0 ticks with Kind Utc, and any other value is written as it is.
        /// </summary>
        [OnSerializing]
        protected void OnSerializing( StreamingContext context )
        {
            // Assigns the field rather than the property, so serializing raises no change
            // notification. The sender's own object keeps the UTC-kinded value afterwards.
            if ( CreatedAt == DateTime.MinValue )
                this.createdAt = new DateTime( DateTime.MinValue.Ticks, DateTimeKind.Utc );
            else if ( CreatedAt == DateTime.MaxValue )
                this.createdAt = new DateTime( DateTime.MaxValue.Ticks, DateTimeKind.Utc );

            if ( ModifiedAt == DateTime.MinValue )
                this.modifiedAt = new DateTime( DateTime.MinValue.Ticks, DateTimeKind.Utc );
            else if ( ModifiedAt == DateTime.MaxValue )
                this.modifiedAt = new DateTime( DateTime.MaxValue.Ticks, DateTimeKind.Utc );

            // Lifted comparison on the nullable: null fails both tests and is written as null.
            if ( StartedAt == DateTime.MinValue )
                this.startedAt = new DateTime( DateTime.MinValue.Ticks, DateTimeKind.Utc );
            else if ( StartedAt == DateTime.MaxValue )
                this.startedAt = new DateTime( DateTime.MaxValue.Ticks, DateTimeKind.Utc );
            if ( FinishedAt == DateTime.MinValue )
                this.finishedAt = new DateTime( DateTime.MinValue.Ticks, DateTimeKind.Utc );
            else if ( FinishedAt == DateTime.MaxValue )
                this.finishedAt = new DateTime( DateTime.MaxValue.Ticks, DateTimeKind.Utc );
        }

        /// <summary>
        /// Runs after the members are read and undoes the serializing swap. Because == ignores
        /// Kind, any value with the minimum or maximum ticks is reset to DateTime.MinValue or
        /// DateTime.MaxValue, whose Kind is Unspecified. Example: 0 ticks with Kind Utc from the
        /// input becomes DateTime.MinValue again.
        /// </summary>
        [OnDeserialized]
        protected void OnDeserializing( StreamingContext context )
        {
            if ( this.createdAt == new DateTime( DateTime.MinValue.Ticks, DateTimeKind.Utc ) )
                this.createdAt = DateTime.MinValue;
            else if ( this.createdAt == new DateTime( DateTime.MaxValue.Ticks, DateTimeKind.Utc ) )
                this.createdAt = DateTime.MaxValue;

            if ( this.modifiedAt == new DateTime( DateTime.MinValue.Ticks, DateTimeKind.Utc ) )
                this.modifiedAt = DateTime.MinValue;
            else if ( this.modifiedAt == new DateTime( DateTime.MaxValue.Ticks, DateTimeKind.Utc ) )
                this.modifiedAt = DateTime.MaxValue;

            if ( this.startedAt == new DateTime( DateTime.MinValue.Ticks, DateTimeKind.Utc ) )
                this.startedAt = DateTime.MinValue;
            else if ( this.startedAt == new DateTime( DateTime.MaxValue.Ticks, DateTimeKind.Utc ) )
                this.startedAt = DateTime.MaxValue;
            if ( this.finishedAt == new DateTime( DateTime.MinValue.Ticks, DateTimeKind.Utc ) )
                this.finishedAt = DateTime.MinValue;
            else if ( this.finishedAt == new DateTime( DateTime.MaxValue.Ticks, DateTimeKind.Utc ) )
                this.finishedAt = DateTime.MaxValue;
        }

        #endregion
        
        
        #region Visitor
        
        /// <summary>
        /// Double dispatch: a visitor implementing IFtxDataContractVisitor receives VisitBatchLog
        /// with this instance. Any other visitor type causes a plain Exception whose message names
        /// the found and expected type.
        /// </summary>
        public override void Accept( Sellaza.Epayment.Common.DataContracts.IDataContractBaseVisitor visitor, object[] args = null )
        {
            if ( visitor is IFtxDataContractVisitor )
                ((IFtxDataContractVisitor)visitor).VisitBatchLog( this );
            else
                throw new Exception( string.Format( "The visitor does not have the correct type. Found[{0}], Expected{1}]",
                                                    visitor.GetType().Name,
                                                    typeof(IFtxDataContractVisitor).Name ) );
        }

        #endregion

        
        #region DTO Deserializer infrastructure

        /// <summary>
        /// Builds a new instance and fills it through CopyTo. It is virtual so a subclass can
        /// return a copy of its own type.
        /// </summary>
        public virtual BatchLogDTO Clone()
        {
            BatchLogDTO tgt = new BatchLogDTO();
            CopyTo( tgt );
            return tgt;
        }

        /// <summary>
        /// Copies through the public setters, so tgt raises notifications for changed members. Only
        /// the members assigned below reach the copy, so a new property must be added here for
        /// Clone to carry it.
        /// </summary>
        public void CopyTo( BatchLogDTO tgt )
        {
            tgt.Id = this.Id;
            tgt.CallbackUrl = this.CallbackUrl;
            tgt.ContractId = this.ContractId;
            tgt.FinishedAt = this.FinishedAt;
            tgt.LogId = this.LogId;
            tgt.StartedAt = this.StartedAt;
            tgt.CallbackUrl = this.CallbackUrl;
            tgt.State = this.State;
        }

        #endregion


    }
}
