using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sellaza.Epayment.Common.DataContracts
{
    /// <summary>
    /// A list answered by a service operation.
    /// </summary>
    [DataContract]
    public class ListResult<T>
    {
        [DataMember]
        public List<T> List { get; set; }
    }
}
