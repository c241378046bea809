// Stand-in for the Codecrete.SwissQRBill.Generator library (not served here): the validation
// result that QRBill.Draw throws for invalid bill data, serialisable as QrCode writes it as JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Codecrete.SwissQRBill.Generator
{
    [DataContract]
    public class ValidationMessage
    {
        /// <summary>The bill field at fault, e.g. "account" or "creditor.name".</summary>
        [DataMember]
        public string Field { get; set; }

        [DataMember]
        public string Message { get; set; }
    }

    [DataContract]
    public class ValidationResult
    {
        [DataMember]
        public List<ValidationMessage> ValidationMessages { get; private set; } = new List<ValidationMessage>();

        internal bool HasErrors => ValidationMessages.Count > 0;

        internal void Add(string field, string message)
        {
            ValidationMessages.Add(new ValidationMessage { Field = field, Message = message });
        }
    }

    public class QRBillValidationException : Exception
    {
        public QRBillValidationException(ValidationResult result)
            : base("QR bill data is invalid: " + string.Join("; ", result.ValidationMessages.Select(m => m.Field + ": " + m.Message)))
        {
            Result = result;
        }

        public ValidationResult Result { get; }
    }
}
