/*
 * General Sobaco step answer: result, next URL and its code, session id, contract and file; Result
 * is created on construction and the strings start null.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco
{
    public class Response
    {
        public Response()
        {
            Result = new Result();
        }

        public Result Result { get; set; }
        public string NextUrl { get; set; }
        public int NextUrlCode { get; set; }
        public string SessionId { get; set; }
        public string Contract { get; set; }
        public string File { get; set; }
    }
}
