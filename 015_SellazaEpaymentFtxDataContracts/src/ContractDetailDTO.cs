/*
 * Extends ContractDTO with connection details: an optional proxy flag and proxy object, a required
 * host, port and retry flag, and a list of sessions. The serialization hooks first run the
 * inherited hooks and then each session's, so nested sessions are handled in the same pass. Clone
 * gives the copy its own proxy clone and its own session clones rather than shared objects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    [DataContract()]
    public class ContractDetailDTO : ContractDTO
    {
        #region Properties

        private bool withProxySetup;
        [DataMember( IsRequired = false )]
        public bool WithProxySetup
        {
            get { return withProxySetup; }
            set
            {
                if ( withProxySetup != value )
                {
                    withProxySetup = value;
                    NotifyPropertyChanged( "WithProxySetup" );
                }
            }
        }

        private ProxyDTO proxy;
        [DataMember( IsRequired = false )]
        public ProxyDTO Proxy
        {
            get { return this.proxy; }
            set
            {
                // ProxyDTO is compared with !=. Unless that type overloads the operator, this is a
                // reference test, so a different proxy object with equal contents still notifies.
                if ( this.proxy != value )
                {
                    this.proxy = value;
                    NotifyPropertyChanged( "Proxy" );
                }
            }
        }

        private string host;
        [DataMember( IsRequired = true )]
        public string Host
        {
            get { return this.host; }
            set
            {
                if ( this.host != value )
                {
                    this.host = value;
                    NotifyPropertyChanged( "Host" );
                }
            }
        }

        /// <summary>
        /// As a uint it cannot hold negative values, and a change notification fires only for a
        /// different number.
        /// </summary>
        private uint port;
        [DataMember( IsRequired = true )]
        public uint Port
        {
            get { return this.port; }
            set
            {
                if ( this.port != value )
                {
                    this.port = value;
                    NotifyPropertyChanged( "Port" );
                }
            }
        }

        private bool canRetryInit;
        [DataMember( IsRequired = true )]
        public bool CanRetryInit
        {
            get { return this.canRetryInit; }
            set
            {
                if ( this.canRetryInit != value )
                {
                    this.canRetryInit = value;
                    NotifyPropertyChanged( "CanRetryInit" );
                }
            }
        }

        private List< SessionDTO > sessions;
        [DataMember]
        public List< SessionDTO > Sessions
        {
            get { return this.sessions; }
            set
            {
                if ( !ReferenceEquals( this.sessions, value ) )
                {
                    this.sessions = value;
                    NotifyPropertyChanged( "Sessions" );
                }
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Calls the inherited ContractDTO hook first, then passes the same context to each
        /// session's own hook. A null session list is skipped.
        /// </summary>
        [OnSerializing]
        public void OnSerializing( StreamingContext context )
        {
            base.OnSerializing( context );
            if ( null != this.sessions )
                foreach ( SessionDTO session in this.sessions )
                    session.OnSerializing( context );
        }

        /// <summary>
        /// After reading, runs the inherited hook and then each session's hook, in the same order
        /// as when writing. A null Sessions list is left null.
        /// </summary>
        [OnDeserialized]
        public void OnDeserializing( StreamingContext context )
        {
            base.OnDeserializing( context );
            if ( null != this.sessions )
                foreach ( SessionDTO session in this.sessions )
                    session.OnDeserializing( context );
        }

        #endregion


        #region DTO Deserializer infrastructure

        /// <summary>
        /// Overrides the base Clone so that a ContractDetailDTO yields a copy of its own runtime
        /// type, typed as ContractDTO for callers.
        /// </summary>
        public override ContractDTO Clone()
        {
            ContractDetailDTO tgt = new ContractDetailDTO();
            CopyTo( tgt );
            return tgt;
        }

        public void CopyTo( ContractDetailDTO tgt )
        {
            // Fills the inherited members first through ContractDTO's CopyTo, then the members
            // declared here.
            base.CopyTo( tgt );
            // The proxy is cloned rather than shared, and a null proxy stays null.
            tgt.Proxy = null != this.Proxy ? this.Proxy.Clone() : null;
            tgt.WithProxySetup = this.WithProxySetup;
            tgt.Host = this.Host;
            tgt.Port = this.Port;
            tgt.CanRetryInit = this.CanRetryInit;
            // tgt always gets a fresh list, so a null source list turns into an empty one. Each
            // session is added as its own Clone rather than shared with the source.
            tgt.Sessions = new List<SessionDTO>();
            if ( null != this.Sessions )
                foreach ( SessionDTO sessionDTO in this.Sessions )
                    tgt.Sessions.Add( sessionDTO.Clone() );
        }

        #endregion


        #region Visitor

        /// <summary>
        /// Dispatches to VisitContractDetail for an IFtxDataContractVisitor, and throws a plain
        /// Exception naming both types for any other visitor.
        /// </summary>
        public override void Accept( Sellaza.Epayment.Common.DataContracts.IDataContractBaseVisitor visitor, object[] args = null )
        {
            if ( visitor is IFtxDataContractVisitor )
                ((IFtxDataContractVisitor)visitor).VisitContractDetail( this );
            else
                throw new Exception( string.Format( "The visitor does not have the correct type. Found[{0}], Expected{1}]",
                                                    visitor.GetType().Name,
                                                    typeof( IFtxDataContractVisitor ).Name ) );
        }

        #endregion
        
        
    }
}
