// Stand-in for Swiss Post's barcode label client library PostLogistics.WebServiceBarcode.Client
// (namespace .Messages), which no registry serves: the request and the answers of the label
// service, with their errors and warnings.
using System;
using System.Collections.Generic;
using PostLogistics.WebServiceBarcode.Client.ServiceReference;

namespace PostLogistics.WebServiceBarcode.Client.Messages
{
    /// <summary>
    /// A message with its code and text.
    /// </summary>
    public class BarcodeMessage
    {
        public BarcodeMessage(string code, string message)
        {
            Code = code;
            Message = message;
        }

        public string Code { get; }

        public string Message { get; }
    }

    public class BarcodeError : BarcodeMessage
    {
        public BarcodeError(string code, string message) : base(code, message)
        {
        }
    }

    public class BarcodeWarning : BarcodeMessage
    {
        public BarcodeWarning(string code, string message) : base(code, message)
        {
        }
    }

    /// <summary>
    /// A label request: the recipient, the service codes and the data some delivery instructions need.
    /// </summary>
    public class BarcodeLabelRequest
    {
        internal readonly List<string> ServiceCodes = new List<string>();

        public RecipientAddress Address { get; set; }

        public DateTime DeliveryDate { get; set; } = DateTime.MinValue;

        public int ParcelNo { get; set; }

        public int ParcelTotal { get; set; }

        public string DeliveryPlace { get; set; }

        public void AddServiceCode(string code)
        {
            ServiceCodes.Add(code);
        }
    }

    /// <summary>
    /// The answer to a validation: its errors and warnings.
    /// </summary>
    public class ValidationResponse
    {
        internal readonly List<BarcodeError> Errors = new List<BarcodeError>();
        internal readonly List<BarcodeWarning> Warnings = new List<BarcodeWarning>();

        public bool HasErrors()
        {
            return Errors.Count > 0;
        }

        public IEnumerable<BarcodeError> GetErrors()
        {
            return Errors;
        }

        public bool HasWarnings()
        {
            return Warnings.Count > 0;
        }

        public IEnumerable<BarcodeWarning> GetWarnings()
        {
            return Warnings;
        }
    }

    /// <summary>
    /// The answer to a label request: the label file and its ident code, or the errors.
    /// </summary>
    public class BarcodeLabelResponse : ValidationResponse
    {
        public byte[] LabelBinaryData { get; internal set; }

        public string IdentCode { get; internal set; }
    }
}
