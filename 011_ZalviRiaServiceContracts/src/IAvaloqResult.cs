/*
 * Reports one Avaloq step; RequiredChallengeType is the value the next SubmitMTan call takes.
 */
namespace ZalviRia.ServiceContracts
{
    public interface IAvaloqResult
    {
        int StatusCode { get; set; }
        int RequiredChallengeType { get; set; }
        string Message { get; set; }
        byte[] ResultData { get; set; }
    }
}
