/*
 * Exposes app settings and named sections as string dictionaries. It also reads or writes a single
 * key in one section of a given profile file.
 */
namespace ZalviRia.ServiceContracts
{
    using System.Collections.Generic;

    public interface IConfigManager
    {
        Dictionary<string, string> AppSettings { get; }
        Dictionary<string, Dictionary<string, string>> Sections { get; }

        string GetProfileValue(string section, string key, string defaultValue, string filePath);
        void WriteProfileValue(string section, string key, string value, string filePath);
    }
}
