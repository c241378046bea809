/*
 * A typed payload beside a Result; Result starts null here, unlike in CommResponse.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols
{
    public class DataResult<T>
    {
        public Result Result { get; set; }
        public T Data { get; set; }
    }
}
