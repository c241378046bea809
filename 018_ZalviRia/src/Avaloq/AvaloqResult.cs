using ZalviRia.ServiceContracts;

namespace ZalviRia.Avaloq
{
    /// <summary>
    /// Outcome of one bank call: 200 for success, otherwise the authenticator's result number, the
    /// HTTP status or -1.
    /// </summary>
    public class AvaloqResult : IAvaloqResult
    {
        public int StatusCode { get; set; }

        public int RequiredChallengeType { get; set; }

        public string Message { get; set; }

        public byte[] ResultData { get; set; }
    }
}
