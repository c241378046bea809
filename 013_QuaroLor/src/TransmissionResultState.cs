namespace QuaroLor
{
    /// <summary>
    /// What a result call found for one domain; None until a result has been read.
    /// </summary>
    public enum TransmissionResultState
    {
        None,
        Success,
        Processing,
        CompletionReleaseMissing,
        NotSupported,
        Error
    }
}
