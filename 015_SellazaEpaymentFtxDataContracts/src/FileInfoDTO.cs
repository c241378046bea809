/*
 * Describes a stored file for exchange over a data contract: its identity, original name and path
 * (long and short forms), format, last-modified time, size, checksum and lock state. Each setter
 * raises PropertyChanged, through NotifyPropertyChanged from DataContractBase, only when the new
 * value differs from the stored one. The serialization hooks mark a last-modified time of
 * DateTime.MinValue or MaxValue as UTC before writing and turn it back after reading. Clone
 * creates an empty instance and fills it through CopyTo.
 */
using System;
using Sellaza.Epayment.Common;
using Sellaza.Epayment.Common.DataContracts;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    [DataContract]
    public class FileInfoDTO : DataContractBase
    {
        private Guid id;
        private string originalName;
        private string originalPath;
        private string originalShortName;
        private string originalShortPath;
        private string format;
        private DateTime originalLastModified;
        /// <summary>
        /// Held as an int, so the size can only range up to 2,147,483,647 bytes.
        /// </summary>
        private int originalFileSize;
        private string checkSum;
        private bool isLocked;

        [DataMember(IsRequired = true)]
        public Guid Id
        {
            get { return id; }
            // The comparison means that assigning the same value again raises no notification.
            set { if (id != value) { id = value; NotifyPropertyChanged("Id"); } }
        }

        [DataMember(IsRequired = true)]
        public string OriginalName 
        {
            get { return this.originalName; }
            set { if (this.originalName != value) { this.originalName = value; this.NotifyPropertyChanged("OriginalName"); }} 
        }

        [DataMember(IsRequired = false)]
        public string OriginalPath 
        {
            get { return this.originalPath; }
            set { if (this.originalPath != value) { this.originalPath = value; this.NotifyPropertyChanged("OriginalPath"); } } 
        }

        [DataMember(IsRequired = false)]
        public string OriginalShortName 
        {
            get { return this.originalShortName; }
            set { if (this.originalShortName != value) { this.originalShortName = value; this.NotifyPropertyChanged("OriginalShortName"); } } 
        }

        [DataMember(IsRequired = false)]
        public string OriginalShortPath 
        {
            get { return this.originalShortPath; }
            set { if (this.originalShortPath != value) { this.originalShortPath = value; this.NotifyPropertyChanged("OriginalShortPath"); } }
        }

        [DataMember(IsRequired = true)]
        public string Format 
        {
            get { return this.format; }
            set { if (this.format != value) { this.format = value; this.NotifyPropertyChanged("Format"); } }
        }

        [DataMember(IsRequired = true)]
        public DateTime OriginalLastModified 
        { 
            get { return this.originalLastModified; } 
            set { if (this.originalLastModified != value) { this.originalLastModified = value; this.NotifyPropertyChanged("OriginalLastModified"); }}        
        }

        [DataMember(IsRequired = true)]
        public int OriginalFileSize 
        { 
            get { return this.originalFileSize; }
            set { if (this.originalFileSize != value) { this.originalFileSize = value; this.NotifyPropertyChanged("OriginalFileSize"); } }            
        }

        [DataMember(IsRequired = true)]
        public string CheckSum
        {
            get { return this.checkSum; }
            set { if (this.checkSum != value) { this.checkSum = value; this.NotifyPropertyChanged("CheckSum"); } }
        }

        [DataMember(IsRequired = true)]
        public bool IsLocked 
        { 
            get { return isLocked;} 
            set { if (isLocked != value) { isLocked = value; this.NotifyPropertyChanged("IsLocked"); } }       
        }

        /// <summary>
        /// This has no DataMember attribute, so it is not serialized; each side computes it from Id
        /// and OriginalName.
        /// </summary>
        public string FtxFilename 
        {
            // The "N" format gives the Guid as 32 hex digits with no hyphens, so a file named
            // report.pdf becomes that hex string, then ".report.pdf"; a null OriginalName gives
            // the hex string and a trailing dot.
            get { return string.Format("{0}.{1}", this.Id.ToString("N"), this.OriginalName); } 
        }

        [OnSerializing]
        public void OnSerializing(StreamingContext context)
        {
            // DateTime equality compares ticks only and ignores Kind, so a MinValue or MaxValue of
            // any kind matches here. The field is written directly, so no PropertyChanged is
            // raised, and after serialization the instance itself keeps the UTC kind.
            if (this.originalLastModified == DateTime.MinValue)
                this.originalLastModified = new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc);
            else if (this.originalLastModified == DateTime.MaxValue)
                this.originalLastModified = new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Utc);
        }

        [OnDeserialized]
        public void OnDeserializing(StreamingContext context)
        {
            // Despite its name, this runs after deserialization because of the OnDeserialized
            // attribute. It turns the UTC-marked extremes back into plain DateTime.MinValue or
            // MaxValue, whose Kind is Unspecified.
            if (this.originalLastModified == new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc))
                this.originalLastModified = DateTime.MinValue;
            else if (this.originalLastModified == new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Utc))
                this.originalLastModified = DateTime.MaxValue;
        }

        /// <summary>
        /// Always builds a FileInfoDTO, not a derived type.
        /// </summary>
        public virtual FileInfoDTO Clone()
        {
            var tgt = new FileInfoDTO();
            this.CopyTo(tgt);
            return tgt;
        }

        /// <summary>
        /// Each assignment goes through the target's setter, so the target raises PropertyChanged
        /// for every value that actually changes. The strings are shared, which is harmless because
        /// strings are immutable.
        /// </summary>
        public void CopyTo(FileInfoDTO tgt)
        {
            tgt.Id = this.Id;
            tgt.CheckSum = this.CheckSum;
            tgt.Format = this.Format;
            tgt.OriginalFileSize = this.OriginalFileSize;
            tgt.OriginalLastModified = this.OriginalLastModified;
            tgt.OriginalName = this.OriginalName;
            tgt.OriginalPath = this.OriginalPath;
            tgt.OriginalShortName = this.OriginalShortName;
            tgt.OriginalShortPath = this.OriginalShortPath;
            tgt.IsLocked = this.IsLocked;
        }

    }
}
