/*
 * Carries proxy settings as a serializable data contract whose setters raise a change notification
 * only when the stored value actually changes. Clone creates a fresh instance and fills it through
 * CopyTo. Because CopyTo assigns every property through the target's setters, the copy raises a
 * notification for each value that differs from its default. Accept requires the visitor to
 * implement the Ftx visitor interface and then hands this proxy to VisitProxy.
 */
using Sellaza.Epayment.Common.DataContracts;
using System;
using System.Runtime.Serialization;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    /// <summary>
    /// Only members marked DataMember take part in serialization. Id, Name, Host and Port must be
    /// present when reading, while Userid and Password may be missing.
    /// </summary>
    [DataContract]
    public class ProxyDTO : DataContractBase
    {
        private System.Guid id;
        private string name;
        private string host;
        private uint port;
        private string userid;
        private string password;

        [DataMember(IsRequired = true)]
        public System.Guid Id
        {
            get
            {
                return id;
            }
            set
            {
                // The equality check keeps an assignment of the same Guid from raising a second
                // notification.
                if (id != value)
                {
                    id = value;
                    NotifyPropertyChanged("Id");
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
                // String inequality compares contents, so assigning an equal string from another
                // instance raises nothing, and neither does null over null.
                if (name != value)
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        [DataMember(IsRequired = true)]
        public string Host
        {
            get
            {
                return host;
            }
            set
            {
                if (host != value)
                {
                    host = value;
                    NotifyPropertyChanged("Host");
                }
            }
        }

        [DataMember(IsRequired = true)]
        public uint Port
        {
            get
            {
                return port;
            }
            set
            {
                // Port is unsigned, so negative numbers cannot be stored; no upper limit is
                // checked here.
                if (port != value)
                {
                    port = value;
                    NotifyPropertyChanged("Port");
                }
            }
        }

        /// <summary>
        /// Optional, so a serialized proxy without credentials still reads back, and Userid is then
        /// left null.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Userid
        {
            get
            {
                return userid;
            }
            set
            {
                if (userid != value)
                {
                    userid = value;
                    NotifyPropertyChanged("Userid");
                }
            }
        }

        [DataMember(IsRequired = false)]
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                if (password != value)
                {
                    password = value;
                    NotifyPropertyChanged("Password");
                }
            }
        }

        /// <summary>
        /// Virtual so a subclass can return its own type; this version creates a plain ProxyDTO and
        /// copies into it.
        /// </summary>
        public virtual ProxyDTO Clone()
        {
            ProxyDTO target = new ProxyDTO();
            this.CopyTo(target);
            return target;
        }

        public void CopyTo(ProxyDTO tgt)
        {
            // Id is copied as well, so the copy shares the source's identity instead of getting a
            // new Guid.
            tgt.Id       = this.Id;

            // Each assignment runs through the target's setter, so the target raises a
            // notification only for the properties whose values differ from its own.
            tgt.Host     = this.Host;
            tgt.Name     = this.Name;
            tgt.Password = this.Password;
            tgt.Port     = this.Port;
            tgt.Userid   = this.Userid;
        }

        public override void Accept(IDataContractBaseVisitor visitor, object[] args = null)
        {
            // The as-cast yields null for a visitor of the wrong type, which leads to the
            // Exception below instead of an InvalidCastException.
            var ftxvisitor = visitor as IFtxDataContractVisitor;
            if (ftxvisitor == null)
                throw new Exception(string.Format("The visitor does not have the correct type. Found[{0}], Expected{1}]", visitor.GetType().Name, typeof(IFtxDataContractVisitor).Name));

            // Second step of the double dispatch: the visitor's VisitProxy runs with this proxy as
            // its argument.
            ftxvisitor.VisitProxy(this);
        }

    }
}
