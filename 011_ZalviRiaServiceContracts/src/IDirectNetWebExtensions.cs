/*
 * Declares one helper that turns XML content into an escaped CDATA section string.
 */
namespace ZalviRia.ServiceContracts
{
    public interface IDirectNetWebExtensions
    {
        /// <param name="xmlContent"></param>
        string GetEscapedCDataSection(string xmlContent);
    }
}
