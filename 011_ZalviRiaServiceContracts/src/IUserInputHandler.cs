/*
 * Lets the user pick one of several strings, returned as a short, and reports the language code.
 */
namespace ZalviRia.ServiceContracts
{
    using System;
    using System.Threading.Tasks;

    public interface IUserInputHandler
    {
        Task<short> SelectUserChoiceTask(string[] inputStrings, Guid batchLogId, string propertyName, string label);

        string GetLanguageCode();
    }
}
