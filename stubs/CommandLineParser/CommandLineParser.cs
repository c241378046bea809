// Stand-in for the CommandLineParser 1.x API (namespace CommandLine) that Viewgen calls: options are
// public fields marked with OptionAttribute; a method marked with HelpOptionAttribute returns the
// help screen. Written from Viewgen's calls; only 2.x, whose API differs, is served here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace CommandLine
{
    /// <summary>
    /// Parses command line arguments into the fields of an options object.
    /// </summary>
    public interface ICommandLineParser
    {
        bool ParseArguments(string[] args, object options);

        bool ParseArguments(string[] args, object options, TextWriter helpWriter);
    }

    /// <summary>
    /// Marks a field as an option: "-s value" or "--long value"; a bool field is set by the option alone.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class OptionAttribute : Attribute
    {
        public OptionAttribute(string shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public string ShortName { get; private set; }

        public string LongName { get; private set; }

        public bool Required { get; set; }

        public string HelpText { get; set; }
    }

    /// <summary>
    /// Marks the method that returns the help screen, shown for -h/--help and for a failed parse.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HelpOptionAttribute : Attribute
    {
        public string HelpText { get; set; }
    }

    /// <summary>
    /// Fills the options object from the arguments. Known options are set even when the parse fails;
    /// it fails on an unknown argument, a missing value, a missing required option or on -h/--help.
    /// </summary>
    public class CommandLineParser : ICommandLineParser
    {
        public bool ParseArguments(string[] args, object options)
        {
            return ParseArguments(args, options, null);
        }

        public bool ParseArguments(string[] args, object options, TextWriter helpWriter)
        {
            var fields = new List<KeyValuePair<FieldInfo, OptionAttribute>>();
            foreach (FieldInfo field in options.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var option = (OptionAttribute)Attribute.GetCustomAttribute(field, typeof(OptionAttribute));
                if (option != null)
                {
                    fields.Add(new KeyValuePair<FieldInfo, OptionAttribute>(field, option));
                }
            }

            bool ok = true;
            bool help = false;
            var given = new List<FieldInfo>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-h" || args[i] == "--help")
                {
                    help = true;
                    continue;
                }
                KeyValuePair<FieldInfo, OptionAttribute> match = fields.Find(f => Names(f.Value, args[i]));
                if (match.Key == null)
                {
                    ok = false;
                    continue;
                }
                if (match.Key.FieldType == typeof(bool))
                {
                    match.Key.SetValue(options, true);
                }
                else if (i + 1 < args.Length)
                {
                    match.Key.SetValue(options, Convert.ChangeType(args[++i], match.Key.FieldType));
                }
                else
                {
                    ok = false;
                    continue;
                }
                given.Add(match.Key);
            }
            foreach (var f in fields)
            {
                if (f.Value.Required && !given.Contains(f.Key))
                {
                    ok = false;
                }
            }

            if ((help || !ok) && helpWriter != null)
            {
                foreach (MethodInfo method in options.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    if (Attribute.IsDefined(method, typeof(HelpOptionAttribute)))
                    {
                        helpWriter.WriteLine(method.Invoke(options, null));
                    }
                }
            }
            return ok && !help;
        }

        private static bool Names(OptionAttribute option, string arg)
        {
            return (!string.IsNullOrEmpty(option.ShortName) && arg == "-" + option.ShortName)
                || (!string.IsNullOrEmpty(option.LongName) && arg == "--" + option.LongName);
        }
    }
}
