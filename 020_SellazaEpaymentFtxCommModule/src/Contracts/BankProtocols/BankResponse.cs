/*
 * A bank's code and message; ToString quotes both and prints empty quotes for a null value.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols
{
    public class BankResponse
    {
        public string Message { get; set; }
        public string Code { get; set; }

        public override string ToString()
        {
            return string.Format("Code = \"{0}\" Message = \"{1}\"", Code, Message);
        }
    }
}
