using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Sellaza.Epayment.Common.DataContracts
{
    /// <summary>
    /// Base of every data contract: raises change notices for its properties and accepts a visitor.
    /// </summary>
    [DataContract]
    public abstract class DataContractBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Contracts that take part in a visit override this; the others ignore the visitor.
        /// </summary>
        public virtual void Accept(IDataContractBaseVisitor visitor, object[] args = null)
        {
        }
    }
}
