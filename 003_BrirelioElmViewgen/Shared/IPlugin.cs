using System.IO;

namespace Brirelio.Elm.Viewgen.Shared
{
    /// <summary>
    /// A viewgen plugin. Viewgen finds each public, non-abstract class implementing it in the DLLs
    /// beside Viewgen.exe and runs the one whose name and supported ELM version match.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>Usage text shown in Viewgen's help screen</summary>
        string GetUsageString();

        /// <summary>Name given with -p (compared ignoring case)</summary>
        string GetName();

        /// <summary>ELM version of the documents this plugin reads</summary>
        Version GetSupportedVersion();

        /// <summary>Where the plugin writes its output</summary>
        void SetTextWriter(TextWriter writer);

        /// <summary>Runs the plugin on the document with the arguments Viewgen does not know</summary>
        void Invoke(ViewgenDocument document, string[] args);
    }
}
