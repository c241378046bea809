/*
 * Describes a date/time field with a nullable value, lower and upper bounds and a second label.
 * Around serialization it rewrites DateTime.MinValue and MaxValue in all three date fields,
 * marking them UTC before writing and restoring them after reading. Clone and CopyTo copy the base
 * members and then these four.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sellaza.Epayment.Common;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    /// <summary>
    /// Represents metadata of DateTime type.
    /// </summary>
    [DataContract]
    public class MetaDataDateTimeDTO : MetaDataBaseDTO
    {
        private DateTime? data;
        private DateTime minimum;
        private DateTime maximum;
        private string secondLabel;

        [DataMember]
        public DateTime? Data
        {
            get { return data; }
            set { if (data != value) { data = value; NotifyPropertyChanged("Data"); } }
        }

        [DataMember]
        public DateTime Minimum
        {
            get { return this.minimum; }
            set { if (this.minimum != value) { this.minimum = value; this.NotifyPropertyChanged("Minimum"); } }
        }

        [DataMember]
        public DateTime Maximum
        {
            get { return this.maximum; }
            set { if (this.maximum != value) { this.maximum = value; this.NotifyPropertyChanged("Maximum"); } }
        }

        [DataMember]
        public string SecondLabel
        {
            get { return this.secondLabel; }
            set { if (this.secondLabel != value) { this.secondLabel = value; this.NotifyPropertyChanged("SecondLabel"); } }
        }

        /// <summary>
        /// The fields are written directly, so no notifications are raised. For the nullable data,
        /// comparing null with MinValue is false, so null passes through. Because equality ignores
        /// Kind, an unset Minimum (default MinValue, Unspecified) matches and is written as UTC
        /// MinValue.
        /// </summary>
        [OnSerializing]
        public void OnSerializing(StreamingContext context)
        {
            if (this.data == DateTime.MinValue)
                this.data = new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc);
            else if (this.data == DateTime.MaxValue)
                this.data = new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Utc);

            if (this.minimum == DateTime.MinValue)
                this.minimum = new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc);
            else if (this.minimum == DateTime.MaxValue)
                this.minimum = new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Utc);

            if (this.maximum == DateTime.MinValue)
                this.maximum = new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc);
            else if (this.maximum == DateTime.MaxValue)
                this.maximum = new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Utc);
        }

        /// <summary>
        /// Runs after reading because of the OnDeserialized attribute. A value at MinValue or
        /// MaxValue ticks goes back to the plain, Unspecified-kind constant, and each field is
        /// handled on its own.
        /// </summary>
        [OnDeserialized]
        public void OnDeserializing(StreamingContext context)
        {
            if (this.data == new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc))
                this.data = DateTime.MinValue;
            else if (this.data == new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Utc))
                this.data = DateTime.MaxValue;

            if (this.minimum == new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc))
                this.minimum = DateTime.MinValue;
            else if (this.minimum == new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Utc))
                this.minimum = DateTime.MaxValue;

            if (this.maximum == new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc))
                this.maximum = DateTime.MinValue;
            else if (this.maximum == new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Utc))
                this.maximum = DateTime.MaxValue;
        }

        #region Clone (copy)
        public override MetaDataBaseDTO Clone()
        {
            MetaDataDateTimeDTO tgt = new MetaDataDateTimeDTO();
            this.CopyTo(tgt);
            return tgt;
        }

        public void CopyTo(MetaDataDateTimeDTO tgt)
        {
            base.CopyTo(tgt);
            // The values are DateTime structs and nullable structs, so the copy holds its own
            // values.
            tgt.Data = Data;
            tgt.Minimum = Minimum;
            tgt.Maximum = Maximum;
            tgt.SecondLabel = SecondLabel;
        }
        #endregion

        #region Visitor handling
        public override void Accept(IMetaDataVisitor v)
        {
            if (v != null)
                v.HandleDateTime(this);
        }
        #endregion
    }
}
