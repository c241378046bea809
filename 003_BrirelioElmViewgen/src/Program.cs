/*
 * Loads plugin types from the DLLs next to the executable and runs one of them on an XML document
 * named on the command line. The static plugins field scans that directory once. Main first
 * pre-scans the raw arguments to pick a log file, a log level and plugin aliases, then builds the
 * output writer. It then calls DoMain while Console is redirected to a temp file. DoMain splits
 * the arguments into those the main parser knows and those handed to the plugin, loads the
 * document, picks a plugin matching both name and document version, optionally anonymizes the
 * document, and invokes the plugin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CommandLine;
using CommandLine.Text;
using Brirelio.Elm.Viewgen.Shared;
using Brirelio.Elm.Viewgen.Plugin.Anonymizer.basis;
using Version = Brirelio.Elm.Viewgen.Shared.Version;

namespace Brirelio.Elm.Viewgen
{
	/// <summary>
	/// Finds and instantiates viewgen plugins. Makes heavy use
	/// of reflection!
	/// </summary>
	public class PluginServices  
	{
        /// <summary>
		/// A simple struct for holding plugin informations
		/// </summary>
		public struct AvailablePlugin 
		{
			/// <summary>
			/// File the plugin type was loaded from; CreateInstance loads from this path again.
			/// </summary>
			public string AssemblyPath;
			/// <summary>
			/// Full type name, passed to Assembly.CreateInstance to rebuild the plugin.
			/// </summary>
			public string FullName;
			/// <summary>
			/// Name reported by the plugin itself; DoMain compares it case-insensitively with the
			/// -p value.
			/// </summary>
			public string PluginName;
			/// <summary>
			/// Document version the plugin supports; DoMain requires exact equality with the loaded
			/// document's version.
			/// </summary>
			public Version Version;

			public string UsageString
			{
				get
				{
					// Each read creates a fresh plugin instance, so building the help text
					// instantiates every plugin once more.
					IPlugin pluginInstance = CreateInstance(this);
					return pluginInstance == null ? string.Empty : pluginInstance.GetUsageString();
				}
			}
		}


        /// <summary>
		/// Scans the given directory for active plugins, load the dll and check whether
		/// the dll and the type is a IPlugin interface. Then they are stored as AvailablePlugin
		/// struct. 
		/// </summary>
		/// <param name="strPath">Path where the plugin DLL files can be found</param>
		/// <param name="strInterface">Interface name to look for</param>
		public static AvailablePlugin[] FindPlugins(string strPath,string strInterface)
		{
			// Collects AvailablePlugin values from every examined assembly.
			var plugins = new ArrayList();
			int i;

			// Searches only the given directory, without subdirectories.
			var filenames = Directory.GetFileSystemEntries(strPath, "*.dll");
			for (i = 0; i<= filenames.Length -1;i++)
			{
                // The match is a case-sensitive suffix test, so a file named e.g. "Shared.dll" is
                // still scanned.
                if(!filenames[i].EndsWith("shared.dll") && !filenames[i].EndsWith("vjsnativ.dll"))
                {
					try
					{
						// needed because Load might produces an unknown assembly context and would load two times the same assembly (vjsnativé.dll is known by vjslibs.dll!?!)
						// While still in a known assembly context, we can use CreateInstance later... On .NET1 we could use LoadWithPartialName, but now this is obsolete.
						Assembly objDLL = Assembly.LoadFrom(filenames[i]);
						// ExamineAssembly adds any matches directly to the shared list.
						ExamineAssembly(objDLL,strInterface,plugins);
					}
					catch(Exception ex)
					{
						// A DLL that fails to load is reported and skipped, so one bad file does
						// not stop the scan.
						Console.WriteLine(ex.ToString());
					}
                }
			}
			// return as array
			var availablePlugins = new AvailablePlugin[plugins.Count];
			// With no plugins found the method returns null rather than an empty array; the
			// Program field turns that null into an empty array.
			if(plugins.Count != 0)
			{
				plugins.CopyTo(availablePlugins);
				return availablePlugins;
			}
			return null;
		}

		/// <summary>
		/// Looks at given dll, and checks out the plugin dll for specified interface
		/// </summary>
		static private void ExamineAssembly(Assembly objDLL, String strInterface,IList plugins)
		{
			try
			{
				// GetTypes throws ReflectionTypeLoadException if any type cannot be loaded, and
				// then none of the types in this DLL are registered.
				Type[] objTypes = objDLL.GetTypes();

				foreach(Type objType in objTypes)
				{
					if (objType.IsPublic)
					{
						// Abstract types cannot be instantiated, so only concrete public classes
						// qualify.
						if ((objType.Attributes & TypeAttributes.Abstract) != TypeAttributes.Abstract)
						{
							// The interface is matched by name, ignoring case, not by type
							// identity.
							if (null != objType.GetInterface(strInterface,true))
							{
								// This instance exists only to query the name and supported
								// version, and is then dropped.
								var objPlugin = (IPlugin) objDLL.CreateInstance(objType.FullName);
								if(objPlugin != null)
								{
									AvailablePlugin plugin = new AvailablePlugin();
									plugin.AssemblyPath = objDLL.Location;
									plugin.FullName = objType.FullName;
									plugin.PluginName = objPlugin.GetName();
									plugin.Version = objPlugin.GetSupportedVersion();
									plugins.Add(plugin);
								}
							}
						}
					}
				}
			}
			catch(System.Reflection.ReflectionTypeLoadException e)
			{
				foreach(var ex in e.LoaderExceptions)
				{
					// Each loader failure is printed with its inner exception and stack trace;
					// other exception types propagate to the catch in FindPlugins.
					Console.WriteLine(ex.InnerException);
					Console.WriteLine(ex.StackTrace);
				}
			}
		}

		/// <summary>
		/// Loads the specified assembly and creates an instance of it with <see cref="Assembly.CreateInstance(string)"/>
		/// </summary>
		/// <param name="plugin">Plugin to instantiate</param>
		/// <returns>The instance of an assemlby</returns>
		static public IPlugin CreateInstance(AvailablePlugin plugin)
		{
			object instance;
			try
			{
				// Loading the same path again with LoadFrom reuses the assembly already loaded in
				// the load-from context, so the type found during the scan is the one
				// instantiated.
				instance = Assembly.LoadFrom(plugin.AssemblyPath).CreateInstance(plugin.FullName);
			}
			catch(Exception)
			{
				// Any load or construction failure returns null instead of throwing.
				return null;
			}
			return (IPlugin) instance;
		}
	}

    /// <summary>
    /// Program entry class
    /// </summary>
	public class Program 
	{
		// Store plugins globaly, so we have avoid double-loading of the assemblies (see findPlugins function)
		private static readonly PluginServices.AvailablePlugin[] plugins = PluginServices.FindPlugins(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), typeof(IPlugin).Name) ?? new PluginServices.AvailablePlugin[0]; 
		

		/// <summary>
		/// Prints the version of attached assemblies
		/// </summary>
		static void PrintVersions(TextWriter writer)
        {
            // These are the assemblies referenced by this executable, not the scanned plugins.
            AssemblyName[] dlls = Assembly.GetExecutingAssembly().GetReferencedAssemblies();
            // Viewgen assemblies are reported with the executable's own version string instead of
            // the referenced assembly version.
            String shared = Utils.GetVersionFromAssembly(Assembly.GetExecutingAssembly());
			foreach(var assemblyName in dlls)
			{
				writer.WriteLine("Assembly: " + assemblyName.Name, LogLevel.INFO);
				if (assemblyName.Name.Contains("Brirelio.Elm.Viewgen"))
				{
					writer.WriteLine("Version: " + shared, LogLevel.INFO);
				}
				else
				{
					writer.WriteLine("Version: " + assemblyName.Version, LogLevel.INFO);
				}
                writer.WriteLine("", LogLevel.INFO);
			}
			writer.WriteLine("Assembly: " + Assembly.GetExecutingAssembly().GetName().Name, LogLevel.INFO);
			// The executable itself is listed last.
			writer.WriteLine("Version: " + shared, LogLevel.INFO);
			// no problem for the quick return here
			Environment.Exit(0);
		}

        /// <summary>
        /// Splits the arguments into options the main parser understands and everything else, which
        /// goes to the plugin untouched. For example, "-p Foo -x a.xml -o out" gives main
        /// ["-p","Foo","-x","a.xml"] and plugin ["-o","out"]. Options that take a value consume the
        /// next argument without inspecting it. If such an option is the last argument, the index
        /// read throws, and DoMain handles that by printing usage.
        /// </summary>
        private static MainAndPluginArgs SeparateArgsToMainAndPlugin(string[] args)
        {
            var i = 0;
            var mainArgs = new ArrayList();
            var pluginArgs = new ArrayList();
            for (; i < args.Length; i++)
            {
                // -h is not listed among the main options, so it reaches the plugin; DoMain later
                // checks for it there.
                if (args[i].Equals("-p") || args[i].Equals("--plugin"))
                {
                    mainArgs.Add(args[i]);
                    mainArgs.Add(args[i + 1]);
                    i++;
                }
                else if(args[i].Equals("-x") || args[i].Equals("--xml"))
                {
                    mainArgs.Add(args[i]);
                    mainArgs.Add(args[i + 1]);
                    i++;
                }
                else if (args[i].Equals("-a") || args[i].Equals("--anonymize"))
                {
                    mainArgs.Add(args[i]);
                }
                else if (args[i].Equals("-log") || args[i].Equals("--log"))
                {
                    mainArgs.Add(args[i]);
                    try
                    {
                        // The log path is optional: a following token that starts with "-" is
                        // treated as the next option, not as a path.
                        if (!args[i + 1].StartsWith("-"))
                        {
                            specialLogFile = args[i + 1];
                            i ++;
                        }
                        // The current specialLogFile is always added after the flag, so the main
                        // parser sees an explicit value, either the given path or the default.
                        mainArgs.Add(specialLogFile);
                    }
                    catch(Exception)
                    {
                        // do nothing;
                    }
                }
                else if (args[i].Equals("-version") || args[i].Equals("--version"))
                {
                    mainArgs.Add(args[i]);
                }
                else if (args[i].Equals("-L") || args[i].Equals("--logLevel"))
                {
                    mainArgs.Add(args[i]);
                    mainArgs.Add(args[i + 1]);
                    i++;
                }
                else if (args[i].Equals("--exception"))
                {
                    mainArgs.Add(args[i]);
                }
                else
                {
                    // Anything unrecognised, including option values of the plugin, is forwarded
                    // in order.
                    pluginArgs.Add(args[i]);
                }
            }
            return new MainAndPluginArgs
            {
                MainArgs = (string[])mainArgs.ToArray(typeof(string)),
                PluginArgs = (string[])pluginArgs.ToArray(typeof(string))
            };
        }

        /// <summary>
		/// Program main method
		/// </summary>
		public static void Main(string[] args)
        {
            // Defaults come from the Options field initializers, such as logLevel "OFF".
            var options = new Options();
            // Logging to file
            var shouldLogToFile = false;
            // Set when --log has no value of its own, so the default path must be inserted before
            // parsing.
            var shouldAddDefaultLogFile = false;
            var parser = new CommandLineParser();
            // Stays DISABLED unless -L names a known level or -h is present.
            var level = LogLevel.DISABLED;
            for (var i = 0; i < args.Length; i++)
		    {
                // Any "-log" is rewritten to "--log", the long form the Options attribute
                // declares.
                if(args.GetValue(i).Equals("-log") || args.GetValue(i).Equals("--log"))
                {
                    shouldLogToFile = true;
                    args.SetValue("--log",i);
                    try
                    {
                        if (!args[i+1].StartsWith("-"))
                        {
                            // Stored in the shared static so that Logger and
                            // SeparateArgsToMainAndPlugin use the same path.
                            specialLogFile = args[i + 1];
                        }
                        else
                        {
                            shouldAddDefaultLogFile = true;
                        }
                    }
                    catch (Exception)
                    {
                        // --log as the last argument also falls back to the default file.
                        shouldAddDefaultLogFile = true;
                    }
                }
                if (args[i].Equals("-L") || args[i].Equals("--logLevel"))
                {
                    try
                    {
                        // An unknown level name, including the default "OFF", yields DISABLED.
                        level = GetLogLevel(args[i + 1]);
                    }
                    catch (Exception)
                    {
                        level = LogLevel.DISABLED;
                    }
                }
                if (args[i].Equals("-h") || args[i].Equals("--help"))
                {
                    // Help forces INFO so that the usage text is written to standard output.
                    level = LogLevel.INFO;
                }

                // Rewrites the plugin alias in place, so both parsing passes see the real plugin
                // name; only the short form -p and a case-insensitive match are handled.
                if (args[i].Equals("-p") && args[i+1].ToLower().Equals("taxreport"))
                {
					args[i + 1] = "taxaccountingreport";
                }
		    }

            if (shouldAddDefaultLogFile)
            {
                args = addStandardLogFile(args);
            }

            // This first parse fills options for the version flag and the alias check; DoMain
            // parses only the main arguments again.
            parser.ParseArguments(args, options);

            // The writer is chosen before Console is redirected, so Console.Out and Console.Error
            // here are the original streams and keep writing to them during DoMain.
            TextWriter logWriter;
            if (shouldLogToFile)
            {
                logWriter = new Logger(specialLogFile,level);
            }
            else
            {
                switch (level)
                {
                    case LogLevel.DISABLED:
                        // With logging disabled, output is collected in memory and never shown.
                        logWriter = new StringWriter();
                        break;
                    case LogLevel.INFO:
                        logWriter = Console.Out;
                        break;
                    case LogLevel.ERROR:
                        logWriter = Console.Error;
                        break;
                    default:
                        // Reached only if LogLevel has values other than the three handled above.
                        throw new ArgumentOutOfRangeException();
                }
            }
            if(options.PrintVersion)
			{
				// PrintVersions ends the process, so nothing after this runs when --version is
				// given.
				PrintVersions(logWriter);
			}
			
            if ("statisticsreport".Equals(options.Plugin.ToLower()))
            {
                // DoMain parses the arguments again, so the alias is written into them as well.
                args[Array.IndexOf(args, options.Plugin)] = "DocInfoReport";
                // The alias is written into both the parsed options and the raw arguments.
                options.Plugin = "DocInfoReport";
            }
            // Everything plugins write through Console during the run goes to console.log in the
            // temp directory; Dispose restores the streams when DoMain returns or throws.
            using (new ConsoleToFile(Utils.GetTempDirectory() + "/console.log"))
            {
                DoMain(args, parser, options, logWriter);
            }
            
        }

        /// <summary>
        /// Inserts specialLogFile after every --log flag so that the parser receives an explicit
        /// path. For example, ["--log","-p","X"] becomes ["--log","./viewgen.log","-p","X"].
        /// </summary>
        private static string[] addStandardLogFile(string[] args)
        {
            List<string> returnList = new List<string>();
            foreach (string s in args)
            {
                if ("-log".Equals(s) || "--log".Equals(s))
                {
                    returnList.Add(s);
                    returnList.Add(specialLogFile);
                }
                else
                {
                    returnList.Add(s);
                }
            }
            return returnList.ToArray();
        }

        private static LogLevel GetLogLevel(Options options)
        {
            return GetLogLevel(options.logLevel);
        }

        private static LogLevel GetLogLevel(string levelStr)
        {
            // Compares against the string values attached to the enum members; the comparison is
            // case-sensitive.
            if (StringEnum.GetStringValue(LogLevel.ERROR).Equals(levelStr))
            {
                return LogLevel.ERROR;
            }
            if (StringEnum.GetStringValue(LogLevel.INFO).Equals(levelStr))
            {
                return LogLevel.INFO;
            }
            return LogLevel.DISABLED;
        }

        /// <summary>
        /// Default log path; Main and SeparateArgsToMainAndPlugin overwrite it when --log is
        /// followed by a path.
        /// </summary>
        private static string specialLogFile = "./viewgen.log";

        /// <summary>
		/// Do the parsing
		/// </summary>
        /// <param name="args">viewgen and plugin arguments</param>
		/// <param name="parser">A command line parser, which parses the viewgen arguments</param>
		/// <param name="options">Viewgen options</param>
		/// <param name="directConsole">The output console. Either a file or a text stream.</param>
        private static void DoMain(string[] args, ICommandLineParser parser, Options options, TextWriter directConsole)
        {
            // Null if the split throws.
            MainAndPluginArgs mainAndPluginArgs = null;
            try
            {
                mainAndPluginArgs = SeparateArgsToMainAndPlugin(args);
            }
            catch (Exception)
            {
                // Parsing an empty argument list prints the parser's help or error output to the
                // chosen writer.
                parser.ParseArguments(new string[0], options, directConsole);
                if (mainAndPluginArgs != null && mainAndPluginArgs.MainArgsContains("--exception"))
                {
                    throw;
                }
                return;
            }
            // Only the main arguments are parsed here, so plugin-specific options do not make the
            // parse fail.
            if (parser.ParseArguments(mainAndPluginArgs.MainArgs, options, directConsole))
            {
                try
                {
                    // Normalises path separators before the existence check and the load.
                    options.Xml = Utils.BackslashToSlash(options.Xml);

                    if (false == File.Exists(options.Xml))
                    {
                        throw new Exception("XML-File '" + options.Xml + "' does not exist!");
                    }

                    ViewgenDocument viewgen = new ViewgenDocument(options.Xml); 
                    Version version = viewgen.GetVersion;
                    // A document whose version cannot be determined is rejected before any plugin
                    // lookup.
                    if (version == Version.NULL_VERSION)
                    {
                        throw new InvalidDataException("Not a valid ELM document");
                    }

                    bool found = false;
                    PluginServices.AvailablePlugin plugin = new PluginServices.AvailablePlugin();
                    foreach (PluginServices.AvailablePlugin item in plugins)
                    {
                        plugin = item;
                        // Both the name and the document version must match, so a plugin with the
                        // right name but another version is skipped.
                        if ((options.Plugin.ToLower().Equals(plugin.PluginName.ToLower())) && (plugin.Version == version))
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        // When no plugin fits, the full usage, including every plugin's usage
                        // string, is printed instead of an error.
                        directConsole.WriteLine(options.GetUsage());
                        return;
                    }
                    IPlugin pluginInstance = PluginServices.CreateInstance(plugin);
                    // Gives the plugin the same writer as the main program, so plugin output
                    // follows the log settings.
                    pluginInstance.SetTextWriter(directConsole);
                    // if anonymize is used, the document is anonymized and not yet stored
                    // anonymize is always viewgen related so the anonymize -a function is only ia a viewgen 
                    // plugin function
                    if(options.Anonymize)
                    {
                        // Modifies the loaded document in memory before the plugin sees it.
                        new Anonymizer().Anonymize(viewgen);
                    }
                    // There is no input and output file support for all plugins
                    // we thus used here the directly print out function (stdout | file)
                    if(options.LogFile != null)
                    {
                        // When logging to a file, the command line is recorded before the plugin
                        // output.
                        directConsole.Write(Environment.CommandLine);
                    }
                    pluginInstance.Invoke(viewgen, mainAndPluginArgs.PluginArgs);
                }
                catch (Exception e)
                {
                    if (options.DoException)
                    {
                        // With --exception, the original exception propagates out of Main instead
                        // of being printed.
                        throw;
                    }
                    PrintException(e, directConsole);
                }
                finally
                {
                    // Runs on success and on failure, after the plugin has finished.
                    Utils.TryToDeleteTempFiles();
                }
            }
            else
            {
                // A parse failure with --exception throws unless help was requested among the
                // plugin arguments.
                if (mainAndPluginArgs.MainArgsContains("--exception") && !mainAndPluginArgs.PluginArgsContains("-h"))
                {
                    throw new Exception("Something might be wrong with the order of your arguments! Hint: Put required arguments first.");
                }
                else
                {
                    directConsole.Write(Environment.CommandLine);
                    directConsole.WriteLine("Something might be wrong with the order of your arguments!", LogLevel.INFO);
                    directConsole.WriteLine("Hint: Put required arguments first.", LogLevel.INFO);
                }
            }
        }

        /// <summary>
        /// Prints the message and type, then recurses through the InnerException chain, so nested
        /// causes appear in order from outermost to innermost.
        /// </summary>
        private static void PrintException(Exception exception, TextWriter directConsole)
        {
            directConsole.WriteLine("ERROR: " + exception.Message, LogLevel.ERROR);
            directConsole.WriteLine("TYPE: " + exception.GetType(), LogLevel.ERROR);

            if (exception.InnerException != null)
            {
                directConsole.WriteLine("InnerException:", LogLevel.ERROR);
                PrintException(exception.InnerException,directConsole);
            }
        }

        /// <summary>
        /// Class for the help screen, format = help line, option before, and optional options
        /// </summary>
        private sealed class Options
        {
            /// <summary>
            /// Required, so parsing fails when -p is missing; Main also applies aliases to this
            /// value.
            /// </summary>
            [Option("p", "plugin", Required = true, HelpText = "Specify plugin")]
            public string Plugin = string.Empty;

            [Option("a", "anonymize", Required = false, HelpText = "Anonymize the input document before processing")]
            public bool Anonymize = false;

            /// <summary>
            /// Set when --log is present; because addStandardLogFile inserts a path, this holds the
            /// log path, and DoMain checks it for null.
            /// </summary>
            [Option("", "log", Required = false, HelpText = "Output is redirected to viewgen.log")]
            public string LogFile;

            [Option("x", "xml", Required = true, HelpText = "Input xml document")]
            public string Xml;

            /// <summary>
            /// Holds a level name; the effective level is taken from the raw arguments in Main.
            /// </summary>
            [Option("L", "logLevel", Required = false,HelpText = "Set the logging level (OFF [=default] | INFO | ERROR)")]
            public string logLevel = "OFF";

            [Option("", "version", Required = false,HelpText = "Prints Version informations to stdout")]
            public bool PrintVersion;

            [HelpOption(HelpText = "Display this help screen.")]
            public string GetUsage()
            {
                var sb = new System.Text.StringBuilder();
                // The header shows the executable's version string.
                var help = new HelpText("Viewgen.NET, version "+Utils.GetVersionFromAssembly(Assembly.GetExecutingAssembly()))
                {
                    Copyright = new CopyrightInfo("Brirelio",2012)
                };
                help.AddOptions(this);
                // Plugins
                sb.Append(help);
                // Appends one usage block per discovered plugin; each read of UsageString creates
                // a new plugin instance.
                foreach (var plugin in Program.plugins)
                {
                    sb.AppendLine();
                    sb.Append(plugin.UsageString);
                }
                return sb.ToString();
            }

            /// <summary>
            /// Enables rethrowing in DoMain instead of printing the error.
            /// </summary>
            [Option("", "exception", Required = false, HelpText = "Throws runtime exceptions.")]
            public bool DoException;
        }
    }
}
