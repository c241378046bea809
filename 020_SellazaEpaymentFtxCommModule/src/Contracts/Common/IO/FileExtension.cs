namespace Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO
{
    /// <summary>
    /// File formats of the files attached to a batch log item; the member name, upper-cased,
    /// is the format that is compared.
    /// </summary>
    public enum FileExtension
    {
        DTA,
        EZAG,
        DD,
        P001,
        P008,
        XML,
        PDF
    }
}
