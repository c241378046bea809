using System;

namespace Brirelio.Elm.Viewgen.Shared
{
    /// <summary>
    /// Viewgen's own arguments and those it hands on to the plugin.
    /// </summary>
    public class MainAndPluginArgs
    {
        public string[] MainArgs { get; set; }

        public string[] PluginArgs { get; set; }

        public bool MainArgsContains(string arg)
        {
            return Array.IndexOf(MainArgs, arg) >= 0;
        }

        public bool PluginArgsContains(string arg)
        {
            return Array.IndexOf(PluginArgs, arg) >= 0;
        }
    }
}
