// Stand-in for the CommandLineParser 1.x help screen (namespace CommandLine.Text) that Viewgen's
// Options.GetUsage builds: a heading, a copyright line and one line per option.
using System;
using System.Reflection;
using System.Text;

namespace CommandLine.Text
{
    /// <summary>
    /// "Copyright (C) year author".
    /// </summary>
    public class CopyrightInfo
    {
        private readonly string author;
        private readonly int year;

        public CopyrightInfo(string author, int year)
        {
            this.author = author;
            this.year = year;
        }

        public override string ToString()
        {
            return "Copyright (C) " + year + " " + author;
        }
    }

    /// <summary>
    /// The help screen: heading, copyright and the options added with AddOptions.
    /// </summary>
    public class HelpText
    {
        private readonly string heading;
        private readonly StringBuilder options = new StringBuilder();

        public HelpText(string heading)
        {
            this.heading = heading;
        }

        public CopyrightInfo Copyright { get; set; }

        /// <summary>
        /// Adds a line for each field marked with OptionAttribute and for the help method.
        /// </summary>
        public void AddOptions(object target)
        {
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var option = (OptionAttribute)Attribute.GetCustomAttribute(field, typeof(OptionAttribute));
                if (option != null)
                {
                    string names = string.IsNullOrEmpty(option.ShortName) ? "--" + option.LongName : "-" + option.ShortName + ", --" + option.LongName;
                    Add(names, (option.Required ? "Required. " : "") + option.HelpText);
                }
            }
            foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var help = (HelpOptionAttribute)Attribute.GetCustomAttribute(method, typeof(HelpOptionAttribute));
                if (help != null)
                {
                    Add("-h, --help", help.HelpText);
                }
            }
        }

        private void Add(string names, string text)
        {
            options.AppendLine("  " + names.PadRight(20) + " " + text);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(heading);
            if (Copyright != null)
            {
                sb.AppendLine(Copyright.ToString());
            }
            sb.AppendLine();
            sb.Append(options);
            return sb.ToString();
        }
    }
}
