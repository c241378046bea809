/*
 * Describes one client page: its name, title, a list of polymorphic meta-data items, a validation
 * flag, and reload and timeout values in seconds. The KnownType and XmlInclude attributes list the
 * concrete item types, so DataContractSerializer and XmlSerializer can write and read Items whose
 * declared type is only MetaDataBaseDTO. An item type missing from that list cannot be
 * round-tripped. The serialization callbacks walk Items and forward to date items and groups, and
 * groups recurse into their own items. Clone and CopyTo rebuild the item list by cloning each item
 * through its own override.
 */
using System.Runtime.Serialization;
using Sellaza.Epayment.Common.DataContracts;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    /// <summary>
    /// Transfer data object for MetaDataPage
    /// </summary>
    [DataContract()]
    [KnownType(typeof(MetaDataActivityDTO))]
    [XmlInclude(typeof(MetaDataActivityDTO))]
    [KnownType(typeof(MetaDataBinaryDTO))]
    [XmlInclude(typeof(MetaDataBinaryDTO))]
    [KnownType(typeof(MetaDataBoolDTO))]
    [XmlInclude(typeof(MetaDataBoolDTO))]
    [KnownType(typeof(MetaDataButtonsDTO))]
    [XmlInclude(typeof(MetaDataButtonsDTO))]
    [KnownType(typeof(MetaDataChoiceDTO))]
    [XmlInclude(typeof(MetaDataChoiceDTO))]
    [KnownType(typeof(MetaDataFileDownloadDTO))]
    [XmlInclude(typeof(MetaDataFileDownloadDTO))]
    [KnownType(typeof(MetaDataFileUploadDTO))]
    [XmlInclude(typeof(MetaDataFileUploadDTO))]
    [KnownType(typeof(MetaDataShortDTO))]
    [XmlInclude(typeof(MetaDataShortDTO))]
    [KnownType(typeof(MetaDataUShortDTO))]
    [XmlInclude(typeof(MetaDataUShortDTO))]
    [KnownType(typeof(MetaDataIntDTO))]
    [XmlInclude(typeof(MetaDataIntDTO))]
    [KnownType(typeof(MetaDataUIntDTO))]
    [XmlInclude(typeof(MetaDataUIntDTO))]
    [KnownType(typeof(MetaDataDecimalDTO))]
    [XmlInclude(typeof(MetaDataDecimalDTO))]
    [KnownType(typeof(MetaDataDoubleDTO))]
    [XmlInclude(typeof(MetaDataDoubleDTO))]
    [KnownType(typeof(MetaDataStringDTO))]
    [XmlInclude(typeof(MetaDataStringDTO))]
    [KnownType(typeof(MetaDataDateTimeDTO))]
    [XmlInclude(typeof(MetaDataDateTimeDTO))]
    [KnownType(typeof(MetaDataGroupDTO))]
    [XmlInclude(typeof(MetaDataGroupDTO))]
    [KnownType(typeof(MetaDataImageDTO))]
    [XmlInclude(typeof(MetaDataImageDTO))]
    [KnownType(typeof(MetaDataPasswordDTO))]
    [XmlInclude(typeof(MetaDataPasswordDTO))]
    [KnownType(typeof(MetaDataUrlDTO))]
    [XmlInclude(typeof(MetaDataUrlDTO))]
    public class MetaDataPageDTO : DataContractBase
    {
        private string pageName;
        private string title;
        /// <summary>
        /// Holds the items as the base type MetaDataBaseDTO; each entry's runtime type decides
        /// which Clone override runs when the page is copied.
        /// </summary>
        private List<MetaDataBaseDTO> items;
        private bool hasValidationErrors;
        /// <summary>
        /// Seconds between automatic page updates, per the property comment; it is 0 when the
        /// member is absent from the payload, because the member is not required.
        /// </summary>
        private int autoReloadTime;
        private int _timeoutInSeconds;

        /// <summary>
        /// Name of this page
        /// </summary>
        [DataMember()]
        public string PageName
        {
            get
            {
                return pageName;
            }
            set
            {
                if (pageName != value)
                {
                    pageName = value;
                    NotifyPropertyChanged("PageName");
                }
            }
        }

        /// <summary>
        /// Title of this page
        /// </summary>
        [DataMember()]
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                if (title != value)
                {
                    title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Items in this page
        /// </summary>
        [DataMember()]
        public List<MetaDataBaseDTO> Items
        {
            get
            {
                return items;
            }
            set
            {
                if (items != value)
                {
                    items = value;
                    NotifyPropertyChanged("Items");
                }
            }
        }

        /// <summary>
        /// True if there are validation errors on this page
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool HasValidationErrors
        {
            // HasValidationErrors is the only member of this page marked IsRequired = true, so
            // DataContractSerializer rejects an incoming page that lacks it, while the other
            // members fall back to their defaults.
            get
            {
                return hasValidationErrors;
            }
            set
            {
                if (hasValidationErrors != value)
                {
                    hasValidationErrors = value;
                    NotifyPropertyChanged("HasValidationErrors");
                }
            }
        }

        /// <summary>
        /// The time in seconds between each automatic page update (AJAX call)
        /// </summary>
        [DataMember()]
        public int AutoReloadTime
        {
            get
            {
                return autoReloadTime;
            }
            set
            {
                if (autoReloadTime != value)
                {
                    autoReloadTime = value;
                    NotifyPropertyChanged("AutoReloadTime");
                }
            }
        }
        /// <summary>
        /// Element Timeout in seconds
        /// </summary>
        [DataMember(IsRequired = false)]
        public int TimeoutInSeconds
        {
            get { return _timeoutInSeconds; }
            set
            {
                // As with the other setters, an unchanged value is not stored again and raises no
                // notification; for example, setting 30 when the timeout is already 30 does
                // nothing.
                if (_timeoutInSeconds != value)
                {
                    _timeoutInSeconds = value;
                    NotifyPropertyChanged("TimeoutInSeconds");
                }
            }
        }

        /// <summary>
        /// Clients can use this method to update dates serialized as strings (not native date objects)
        /// </summary>
        /// <param name="context"></param>
        [OnSerializing()]
        public void OnSerializing(StreamingContext context)
        {
            // Only items that are MetaDataDateTimeDTO or MetaDataGroupDTO are forwarded; no other
            // item type gets a pre-serialization step here. A null Items list is skipped, so an
            // empty page serializes without error.
            if (items != null)
            {
                foreach (MetaDataBaseDTO item in items)
                {
                    if (item is MetaDataDateTimeDTO)
                    {
                        (item as MetaDataDateTimeDTO).OnSerializing(context);
                    }

                    // Groups forward to their own items in the same way, so a date item nested at
                    // any depth under groups on this page is reached.
                    if (item is MetaDataGroupDTO)
                    {
                        (item as MetaDataGroupDTO).OnSerializing(context);
                    }

                }
            }
        }

        /// <summary>
        /// Clients can use this method to update the dates while they are beeing deserialized
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized()]
        public void OnDeserializing(StreamingContext context)
        {
            // Marked OnDeserialized, this runs after the serializer has filled items, so the
            // forwarded calls act on the date items and groups that were read.
            if (items != null)
            {
                foreach (MetaDataBaseDTO item in items)
                {
                    if (item is MetaDataDateTimeDTO)
                    {
                        (item as MetaDataDateTimeDTO).OnDeserializing(context);
                    }

                    if (item is MetaDataGroupDTO)
                    {
                        (item as MetaDataGroupDTO).OnDeserializing(context);
                    }
                }
            }
        }

        /// <summary>
        /// Clones this object
        /// </summary>
        /// <returns></returns>
        public virtual MetaDataPageDTO Clone()
        {
            MetaDataPageDTO metaDataPage = new MetaDataPageDTO();
            CopyTo(metaDataPage);
            return metaDataPage;
        }

        /// <summary>
        /// Copies this object to the target
        /// </summary>
        /// <param name="tgt"></param>
        public void CopyTo(MetaDataPageDTO tgt)
        {
            // PageName and Title are strings, so sharing their references with the source is
            // enough for an independent copy.
            tgt.PageName = PageName;
            tgt.Title = Title;
            // Items must be non-null here, since it is enumerated without a check. A fresh list is
            // built and each item is cloned through its virtual Clone, so the copy keeps each
            // runtime type and shares no item object with the source; for example, a
            // MetaDataPasswordDTO item yields a new MetaDataPasswordDTO.
            tgt.Items = new List<MetaDataBaseDTO>();
            foreach (var item in Items)
            {
                tgt.Items.Add(item.Clone());
            }
            tgt.HasValidationErrors = HasValidationErrors;
            // TimeoutInSeconds is copied as well, so a clone keeps the element timeout.
            tgt.TimeoutInSeconds = TimeoutInSeconds;
            tgt.AutoReloadTime = AutoReloadTime;
        }

        #region IVistable implements
        /// <summary>
        /// Visits the visitor
        /// </summary>
        /// <param name="visitor"></param>
        /// <param name="args"></param>
        public override void Accept(IDataContractBaseVisitor visitor, object[] args = null)
        {
            // The base visitor interface is narrowed with as, and any visitor that is not an
            // IFtxDataContractVisitor ends in the exception below. A null visitor also fails the
            // cast, and the call to visitor.GetType() then throws a NullReferenceException
            // instead.
            var ftxVisitor = visitor as IFtxDataContractVisitor;
            if (ftxVisitor != null)
            {
                // On success the page hands itself to VisitMetaData, so the visitor, not this
                // class, decides how to walk Items.
                ftxVisitor.VisitMetaData(this);
            }
            else
            {
                throw new Exception(string.Format("The visitor does not have the correct type. Found[{0}], Expected{1}]", visitor.GetType().Name, typeof(IFtxDataContractVisitor).Name));
            }
        }
        #endregion

    }
}
