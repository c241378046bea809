/*
 * Two-level string settings store keyed first by section, then by key; CreateSection has to run
 * for a section before InsertValue can add to it.
 */
using System.Collections.Generic;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.Common
{
    public class ModuleStartupParameters
    {
        /// <summary>
        /// Protected, so subclasses reach the sections directly without the checks below.
        /// </summary>
        protected Dictionary<string, Dictionary<string, string>> _jobStartupSettings;

        public ModuleStartupParameters()
        {
            _jobStartupSettings = new Dictionary<string, Dictionary<string, string>>();
        }

        /// <summary>
        /// Adding a section name that already exists throws ArgumentException, and a null name
        /// throws ArgumentNullException.
        /// </summary>
        public void CreateSection(string sectionName)
        {
            var parameters = new Dictionary<string, string>();
            _jobStartupSettings.Add(sectionName, parameters);
        }

        /// <summary>
        /// Returns false, storing nothing, when the section has not been created.
        /// </summary>
        public bool InsertValue(string section, string key, string value)
        {
            Dictionary<string, string> parameters;
            _jobStartupSettings.TryGetValue(section, out parameters);
            if (parameters != null)
            {
                // A key already in the section throws ArgumentException rather than replacing its
                // value.
                parameters.Add(key, value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A missing section gives an empty string, but a missing key in an existing section throws
        /// KeyNotFoundException, so callers see the two cases differently.
        /// </summary>
        public string ReadValue(string section, string key)
        {
            Dictionary<string, string> parameters;
            _jobStartupSettings.TryGetValue(section, out parameters);
            if (parameters != null)
            {
                return parameters[key];
            }
            return string.Empty;
        }

    }
}
