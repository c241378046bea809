/*
 * Carries one session's type, group, flags and sequence numbers as a serializable data contract,
 * with a change notification on every setter. Two serialization hooks adjust SequenceErrorAt
 * around the DateTime extremes. Before writing, MinValue or MaxValue is given Utc kind, and after
 * reading, the Utc extreme is turned back into the plain DateTime.MinValue or MaxValue. Clone
 * builds a new instance through CopyTo, which copies six members. Accept routes a matching visitor
 * to VisitSession.
 */
using Sellaza.Epayment.Common.DataContracts;
using System;
using System.Runtime.Serialization;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    /// <summary>
    /// Six members are required when reading. SequenceErrorAt, ExpectedSequenceNumber and
    /// SentSequenceNumber are optional and stay at null and 0 when absent.
    /// </summary>
    [DataContract]
    public class SessionDTO : DataContractBase
    {
        private SessionTypeDTO type;
        private string name;
        private SessionGroupDTO group;
        private bool isAllowed;
        private bool isActive;
        private int sequenceNumber;
        /// <summary>
        /// Nullable, so null means no sequence error is recorded; the serialization hooks change
        /// only the two DateTime extremes.
        /// </summary>
        private DateTime? sequenceErrorAt;
        private int expectedSequenceNumber;
        private int sentSequenceNumber;

        [DataMember(IsRequired = true)]
        public SessionTypeDTO Type
        {
            get
            {
                return type;
            }
            set
            {
                if (type != value)
                {
                    type = value;
                    NotifyPropertyChanged("Type");
                }
            }
        }

        [DataMember(IsRequired = true)]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        [DataMember(IsRequired = true)]
        public SessionGroupDTO Group
        {
            get
            {
                return group;
            }
            set
            {
                if (group != value)
                {
                    group = value;
                    NotifyPropertyChanged("Group");
                }
            }
        }

        [DataMember(IsRequired = true)]
        public bool IsAllowed
        {
            get
            {
                return isAllowed;
            }
            set
            {
                if (isAllowed != value)
                {
                    isAllowed = value;
                    NotifyPropertyChanged("IsAllowed");
                }
            }
        }

        [DataMember(IsRequired = true)]
        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    NotifyPropertyChanged("IsActive");
                }
            }
        }

        [DataMember(IsRequired = true)]
        public int SequenceNumber
        {
            get
            {
                return sequenceNumber;
            }
            set
            {
                if (sequenceNumber != value)
                {
                    sequenceNumber = value;
                    NotifyPropertyChanged("SequenceNumber");
                }
            }
        }

        [DataMember]
        public DateTime? SequenceErrorAt
        {
            get
            {
                return sequenceErrorAt;
            }
            set
            {
                // Lifted comparison: null against a value counts as a change, and null against
                // null does not. Two values with equal ticks but different Kind count as equal, so
                // a change of Kind alone keeps the old value and raises nothing.
                if (sequenceErrorAt != value)
                {
                    sequenceErrorAt = value;
                    NotifyPropertyChanged("SequenceErrorAt");
                }
            }
        }

        [DataMember]
        public int ExpectedSequenceNumber
        {
            get
            {
                return expectedSequenceNumber;
            }
            set
            {
                if (expectedSequenceNumber != value)
                {
                    expectedSequenceNumber = value;
                    NotifyPropertyChanged("ExpectedSequenceNumber");
                }
            }
        }

        [DataMember]
        public int SentSequenceNumber
        {
            get
            {
                return sentSequenceNumber;
            }
            set
            {
                if (sentSequenceNumber != value)
                {
                    sentSequenceNumber = value;
                    NotifyPropertyChanged("SentSequenceNumber");
                }
            }
        }


        // Method with the DataContract OnSerializing attribute.
        [OnSerializing]
        public void OnSerializing(StreamingContext context)
        {

            // Comparing a DateTime? with a DateTime gives false for null, so null passes both
            // tests untouched. DateTime equality looks only at ticks, so MinValue of any Kind
            // matches here.
            if(sequenceErrorAt == DateTime.MinValue)
            {
                // Writes the field and not the property, so no notification is raised; the ticks
                // stay the same and only the Kind becomes Utc.
                sequenceErrorAt = new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc);
            }
            else if (sequenceErrorAt == DateTime.MaxValue)
            {
                sequenceErrorAt = new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Utc);
            }
        }

        // Method with the OnDeserialized attribute.
        [OnDeserialized]
        public void OnDeserializing(StreamingContext context)
        {
            // Despite the method name, the OnDeserialized attribute makes it run after all members
            // have been read. Equality ignores Kind, so any value with MinValue ticks matches, and
            // the assignment gives it the Unspecified kind of DateTime.MinValue again.
            if (sequenceErrorAt == new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc))
            {
                sequenceErrorAt = DateTime.MinValue;
            }
            else if (sequenceErrorAt == new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Utc))
            {
                // Same for the maximum: the ticks are unchanged and the Kind is reset to that of
                // DateTime.MaxValue.
                sequenceErrorAt = DateTime.MaxValue;
            }
        }



        /// <summary>
        /// Virtual so a derived type can clone itself; this version creates a plain SessionDTO and
        /// fills it through CopyTo.
        /// </summary>
        public virtual SessionDTO Clone()
        {
            SessionDTO target = new SessionDTO();
            this.CopyTo(target);
            return target;
        }

        /// <summary>
        /// Assigns Type, Group, Name, IsAllowed, IsActive and SequenceNumber through the target's
        /// setters. SequenceErrorAt, ExpectedSequenceNumber and SentSequenceNumber are not
        /// assigned: on a fresh clone they stay null and 0, and on an existing target they keep
        /// their values.
        /// </summary>
        public void CopyTo(SessionDTO tgt)
        {
            //SessionDTO
            tgt.Type = Type;
            tgt.Group = Group;
            tgt.Name = Name;
            tgt.IsAllowed = IsAllowed;
            tgt.IsActive = IsActive;
            tgt.SequenceNumber = SequenceNumber;
        }

        public override void Accept(IDataContractBaseVisitor visitor, object[] args = null)
        {
            // A visitor without the Ftx interface leads to an Exception naming both types; only a
            // matching visitor reaches VisitSession.
            var ftxvisitor = visitor as IFtxDataContractVisitor;
            if (ftxvisitor == null)
                throw new Exception(string.Format("The visitor does not have the correct type. Found[{0}], Expected{1}]", visitor.GetType().Name, typeof(IFtxDataContractVisitor).Name));

            ftxvisitor.VisitSession(this);
        }

    }
}
