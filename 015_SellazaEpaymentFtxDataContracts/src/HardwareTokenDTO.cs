/*
 * Names a hardware token and records its HwTokenDTO type, raising change notification on each real
 * change, with Clone building a copy through CopyTo.
 */
using System;
using Sellaza.Epayment.Common;
using Sellaza.Epayment.Common.DataContracts;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    [DataContract]
    public class HardwareTokenDTO : DataContractBase
    {
        private HwTokenDTO type;
        private string name;

        [DataMember(IsRequired = true)]
        public HwTokenDTO Type
        {
            get { return type; }
            set { if (type != value) { type = value; NotifyPropertyChanged("Type"); } }
        }

        [DataMember(IsRequired = true)]
        public string Name
        {
            get { return name; }
            set { if (name != value) { name = value; NotifyPropertyChanged("Name"); } }
        }

        public virtual HardwareTokenDTO Clone()
        {
            var tgt = new HardwareTokenDTO();
            this.CopyTo(tgt);
            return tgt;
        }

        /// <summary>
        /// Assigns through the target's setters, so the target's listeners are notified of each
        /// change.
        /// </summary>
        public void CopyTo(HardwareTokenDTO tgt)
        {
            tgt.Type = this.Type;
            tgt.Name = this.Name;
        }
    }
}
