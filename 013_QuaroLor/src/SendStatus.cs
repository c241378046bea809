/*
 * Holds the outcome of a send, starting as successful with an empty error message.
 */
namespace QuaroLor
{
    public class SendStatus
    {
        public bool IsSuccessful { get; set; }
        public string ErrorMessage { get; set; }
        public SendStatus()
        {
            IsSuccessful = true;
            ErrorMessage = string.Empty;
        }
    }
}
