/*
 * Carries one step of a batch run as a data contract. It holds its id, a batch log id, creation
 * and modification times, nullable start and finish times, a sequence number, a session type, a
 * per-item state, optional transfer, detail and parameter strings, and a list of file ids. Setters
 * notify only on a real change. Like the batch record, its serialization hooks turn extreme
 * DateTime values into UTC-kinded copies before writing and back after reading. Accept dispatches
 * to VisitBatchLogItem, and Clone combines CopyTo with the start and finish times.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sellaza.Epayment.Common.DataContracts;


namespace Sellaza.Epayment.Ftx.DataContracts
{
    [DataContract()]
    public class BatchLogItemDTO : DataContractBase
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

        private Guid batchLogId;
        [DataMember( IsRequired = true )]
        public Guid BatchLogId 
        {
            get { return this.batchLogId; }
            set 
            {
                if ( this.batchLogId != value )
                {
                    this.batchLogId = value;
                    NotifyPropertyChanged( "BatchLogId" );
                }
            }
        }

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

        /// <summary>
        /// Any int is accepted here, and a change notification fires only when the number actually
        /// differs.
        /// </summary>
        private int sequence;
        [DataMember( IsRequired = true )]
        public int Sequence 
        {
            get { return this.sequence; }
            set 
            {
                if ( this.sequence != value )
                {
                    this.sequence = value;
                    NotifyPropertyChanged( "Sequence" );
                }
            }
        }

        private SessionTypeDTO type;
        [DataMember( IsRequired = true )]
        public SessionTypeDTO Type 
        {
            get { return this.type; }
            set 
            {
                if ( this.type != value )
                {
                    this.type = value;
                    NotifyPropertyChanged( "Type" );
                }
            }
        }

        private ItemExecStateDTO state;
        [DataMember( IsRequired = true )]
        public ItemExecStateDTO State 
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

        private string transferId;
        /// <summary>
        /// The optional strings stay null when they are missing from the input, and setting null
        /// over null raises nothing.
        /// </summary>
        [DataMember( IsRequired = false )]
        public string TransferId 
        {
            get { return this.transferId; }
            set 
            {
                if ( this.transferId != value )
                {
                    this.transferId = value;
                    NotifyPropertyChanged( "TransferId" );
                }
            }
        }

        private string detailInfo;
        [DataMember( IsRequired = false )]
        public string DetailInfo 
        {
            get { return this.detailInfo; }
            set 
            {
                if ( this.detailInfo != value )
                {
                    this.detailInfo = value;
                    NotifyPropertyChanged( "DetailInfo" );
                }
            }
        }

        private string parameter;
        [DataMember( IsRequired = false )]
        public string Parameter 
        {
            get { return this.parameter; }
            set 
            {
                if ( this.parameter != value )
                {
                    this.parameter = value;
                    NotifyPropertyChanged( "Parameter" );
                }
            }
        }

        /// <summary>
        /// The list is held by reference and the getter returns that same instance, so callers who
        /// add or remove ids change this object without any notification.
        /// </summary>
        private List< Guid > fileIds;
        /// <summary>
        /// Without IsRequired the list is optional on input, so it may be null after
        /// deserialization.
        /// </summary>
        [DataMember]
        public List< Guid > FileIds 
        {
            get { return this.fileIds; }
            set 
            {
                // This is a reference test, not a content test. A different list with identical
                // ids still notifies, while reassigning the same instance does not.
                if ( !ReferenceEquals( this.fileIds, value ) )
                {
                    this.fileIds = value;
                    NotifyPropertyChanged( "FileIds" );
                }
            }
        }

        #endregion


        #region Serialization

        /// <summary>
        /// Uses the same scheme as the batch record: extreme values become copies with identical
        /// ticks and Kind Utc, written into the fields so no notification fires. Example:
        /// FinishedAt holding DateTime.MaxValue, 3155378975999999999 ticks, is written with those
        /// ticks and Kind Utc.
        /// </summary>
        [OnSerializing]
        protected void OnSerializing( StreamingContext context )
        {
            if ( CreatedAt == DateTime.MinValue )
                this.createdAt = new DateTime( DateTime.MinValue.Ticks, DateTimeKind.Utc );
            else if ( CreatedAt == DateTime.MaxValue )
                this.createdAt = new DateTime( DateTime.MaxValue.Ticks, DateTimeKind.Utc );

            if ( ModifiedAt == DateTime.MinValue )
                this.modifiedAt = new DateTime( DateTime.MinValue.Ticks, DateTimeKind.Utc );
            else if ( ModifiedAt == DateTime.MaxValue )
                this.modifiedAt = new DateTime( DateTime.MaxValue.Ticks, DateTimeKind.Utc );

            // Null nullable times fail both comparisons and stay null.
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
        /// Reverses the serializing swap once reading is done. Since == ignores Kind, any minimum
        /// or maximum tick value comes back as DateTime.MinValue or DateTime.MaxValue with Kind
        /// Unspecified, and ordinary times keep whatever Kind the serializer produced.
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
        /// Dispatches to VisitBatchLogItem when the visitor implements IFtxDataContractVisitor. Any
        /// other visitor gets a plain Exception whose message names both types.
        /// </summary>
        public override void Accept( Sellaza.Epayment.Common.DataContracts.IDataContractBaseVisitor visitor, object[] args = null )
        {
            if ( visitor is IFtxDataContractVisitor )
                ((IFtxDataContractVisitor)visitor).VisitBatchLogItem( this );
            else
                throw new Exception( string.Format( "The visitor does not have the correct type. Found[{0}], Expected{1}]",
                                                    visitor.GetType().Name,
                                                    typeof(IFtxDataContractVisitor).Name ) );
        }

        #endregion
        
        
        #region DTO Deserializer infrastructure

        /// <summary>
        /// The copy is a fresh instance filled through CopyTo, with the start and finish times
        /// also copied.
        /// </summary>
        public virtual BatchLogItemDTO Clone()
        {
            BatchLogItemDTO tgt = new BatchLogItemDTO();
            CopyTo( tgt );
            // CopyTo does not assign these two members, so Clone sets them itself. A target filled
            // by calling CopyTo directly keeps its own start and finish times.
            tgt.StartedAt = this.StartedAt;
            tgt.FinishedAt = this.FinishedAt;
            return tgt;
        }

        /// <summary>
        /// Assigns through the public setters, so tgt raises a notification for each member whose
        /// value changes. The start and finish times are left to the caller.
        /// </summary>
        public void CopyTo( BatchLogItemDTO tgt )
        {
            tgt.Id = this.Id;
            tgt.BatchLogId = this.BatchLogId;
            tgt.DetailInfo = this.DetailInfo;
            // tgt gets a new list holding the same Guids, so later edits to either list leave the
            // other alone, and a null list stays null. Example: a source holding ids a and b gives
            // tgt its own list of a and b.
            tgt.FileIds = null != this.FileIds ? new List< Guid >( this.FileIds ) : null;
            tgt.Parameter = this.Parameter;
            tgt.Sequence = this.Sequence;
            tgt.State = this.State;
            tgt.TransferId = this.TransferId;
            tgt.Type = this.Type;
        }

        #endregion


    }
}
