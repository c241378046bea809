/*
 * Describes one activity entry in a metadata page: its execution state, short name, last execution
 * time and result message, with change notifications on each. The State setter filters which
 * states it accepts, and the serialization hooks apply the same MinValue/MaxValue Kind switch to
 * the nullable LastExecution. Clone and CopyTo extend the base copy with these members, and Accept
 * hands the object to a visitor's HandleActivity.
 */
using System;
using System.Runtime.Serialization;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{
	[DataContract]
	public class MetaDataActivityDTO : MetaDataBaseDTO
    {
        private ExecStateDTO state;
		[DataMember]
		public ExecStateDTO State 
		{
            get { return state; }
			set { 
                if (state == value)
                    return;
			    // Only New, Done, Failed and RunUnattended are stored; any other value is ignored
			    // without notification. Because DataMember sits on the property, values read
			    // during deserialization pass the same filter.
			    switch(value) {
                    case ExecStateDTO.New:
                    case ExecStateDTO.Done:
                    case ExecStateDTO.Failed:
                    case ExecStateDTO.RunUnattended:
                        state = value;
                        NotifyPropertyChanged("State");
                        break;
                };
            }
		}

        private string shortName;
        [DataMember]
        public string ShortName { get { return shortName; } set { if (shortName != value) { shortName = value; NotifyPropertyChanged("ShortName"); } } }

        private DateTime? lastExecution;
        [DataMember]
        public DateTime? LastExecution { get { return lastExecution; } set { if (lastExecution != value) { lastExecution = value; NotifyPropertyChanged("LastExecution"); } } }

        private string resultMsg;
        [DataMember]
        public string ResultMsg 
        { 
            get
            { 
                return resultMsg; 
            } 
            set 
            { 
                if (resultMsg != value)
                { 
                    resultMsg = value; 
                    NotifyPropertyChanged("ResultMsg"); 
                } 
            } 
        }

		[OnSerializing]
		public void OnSerializing(StreamingContext context)
		{
			// A null LastExecution compares unequal to both sentinels and stays null; only zero or
			// maximum ticks switch to Kind Local, written to the field without notification.
			if (lastExecution == DateTime.MinValue)
			{
				lastExecution = new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Local);
			}
			else if (lastExecution == DateTime.MaxValue) 
			{
				lastExecution = new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Local);
			}
		}
			
		[OnDeserialized]
		public void OnDeserializing(StreamingContext context)
		{
			if (lastExecution == new DateTime (DateTime.MinValue.Ticks, DateTimeKind.Local)) 
			{
				lastExecution = DateTime.MinValue;
			} else if (lastExecution == new DateTime (DateTime.MaxValue.Ticks, DateTimeKind.Local)) 
			{
				lastExecution = DateTime.MaxValue;
			}
		}

		public override MetaDataBaseDTO Clone ()
		{
			var tgt = new MetaDataActivityDTO ();
			CopyTo (tgt);
			return tgt;
		}

		public void CopyTo(MetaDataActivityDTO tgt)
		{
			base.CopyTo (tgt);

            tgt.State = State;

            tgt.ShortName = ShortName;
            tgt.LastExecution = LastExecution;
            tgt.ResultMsg = ResultMsg;
		}

        public override void Accept(IMetaDataVisitor v)
        {
            // A null visitor is ignored silently.
            if (v != null)
                v.HandleActivity(this);
        }
	}
}
