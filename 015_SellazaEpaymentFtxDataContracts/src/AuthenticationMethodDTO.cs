/*
 * Holds one authentication option as a data contract, and all five of its members are marked
 * required. Each setter stores the new value and raises a change notification through the base
 * class, but only when the value actually differs. Clone builds a new instance and fills it
 * through CopyTo.
 */
using System;
using System.Runtime.Serialization;
using Sellaza.Epayment.Common.DataContracts;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    [DataContract( )]
    public class AuthenticationMethodDTO : DataContractBase
    {

        private AuthModeDTO type;
        [DataMember( IsRequired = true )]
        public AuthModeDTO Type
        {
            get { return this.type; }
            set
            {
                // This is an enum comparison, so assigning the value already held raises no
                // notification and listeners see only real changes.
                if ( this.type != value )
                {
                    this.type = value;
                    NotifyPropertyChanged( "Type" );
                }
            }
        }


        private string name;
        [DataMember( IsRequired = true )]
        public string Name
        {
            get { return this.name; }
            set
            {
                // String != compares contents, so assigning an equal string held in a different
                // object raises no notification, and neither does null over null.
                if ( this.name != value )
                {
                    this.name = value;
                    NotifyPropertyChanged( "Name" );
                }
            }
        }

        private bool needsHardwareToken;
        [DataMember( IsRequired = true )]
        public bool NeedsHardwareToken
        {
            get { return this.needsHardwareToken; }
            set
            {
                if ( this.needsHardwareToken != value )
                {
                    this.needsHardwareToken = value;
                    NotifyPropertyChanged( "NeedsHardwareToken" );
                }
            }
        }


        private bool needsPersonalData;
        [DataMember( IsRequired = true )]
        public bool NeedsPersonalData
        {
            get { return this.needsPersonalData; }
            set
            {
                if ( this.needsPersonalData != value )
                {
                    this.needsPersonalData = value;
                    NotifyPropertyChanged( "NeedsPersonalData" );
                }
            }
        }

        private bool hasKeys;
        [DataMember( IsRequired = true )]
        public bool HasKeys
        {
            get { return this.hasKeys; }
            set
            {
                if ( this.hasKeys != value )
                {
                    this.hasKeys = value;
                    NotifyPropertyChanged( "HasKeys" );
                }
            }
        }


        /// <summary>
        /// Virtual so a derived type can return a copy of its own kind. All members are values or
        /// immutable strings, so the copy shares no mutable state with the source.
        /// </summary>
        public virtual AuthenticationMethodDTO Clone()
        {
            AuthenticationMethodDTO tgt = new AuthenticationMethodDTO();
            CopyTo( tgt );
            return tgt;
        }

        /// <summary>
        /// Assigns through the public setters, so tgt raises a change notification for each member
        /// whose value differs from what it held before.
        /// </summary>
        public void CopyTo( AuthenticationMethodDTO tgt )
        {
            tgt.Type = this.Type;
            tgt.Name = this.Name;
            tgt.NeedsHardwareToken = this.NeedsHardwareToken;
            tgt.NeedsPersonalData = this.NeedsPersonalData;
            tgt.HasKeys = this.HasKeys;
        }

    }
}
