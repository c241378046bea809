/*
 * Generates a Windows batch script in memory, writes it to a uniquely named .bat file in the
 * current directory, runs it and deletes it afterwards. The script restarts the print spooler
 * service, deletes named printer queues and drivers with printui, and then installs a printer
 * through bizprinter.exe. Command-line arguments other than "hidden" are passed to the script.
 * "hidden" runs it without a console window. The script's non-empty output lines are echoed to
 * this console while it runs.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace GenericConsole
{
    class Program
    {
		static string batchFileContents = "exit";
		/// <summary>
		/// When true, the script's output is piped back and echoed line by line. When false, only a
		/// single status message is printed.
		/// </summary>
		static readonly bool redirectStandardOutput = true;

		static void Main(string[] args)
        {
			// Every script line ends in CRLF, the line ending cmd.exe expects. "$&$" marks a
			// double quote and is swapped in once the text is complete.
			batchFileContents = "@echo off" + "\r\n";
			batchFileContents += "echo TordeNex - Printer Install" + "\r\n";
			batchFileContents += "echo.------------------------" + "\r\n";
			batchFileContents += "echo." + "\r\n";
			batchFileContents += "" + "\r\n";
			batchFileContents += "echo Restarting print spooler..." + "\r\n";
			batchFileContents += "echo." + "\r\n";
			batchFileContents += "setlocal enabledelayedexpansion " + "\r\n";
			batchFileContents += "set countStop=0" + "\r\n";
			batchFileContents += "set countStart=0" + "\r\n";
			batchFileContents += "" + "\r\n";
			// findstr sets errorlevel 0 on a match. A running spooler is stopped and a stopped one
			// is left alone. Any other state waits 3 seconds and retries, and after the third
			// retry countStop reaches 3 and control moves on.
			batchFileContents += ":stopSpooler" + "\r\n";
			batchFileContents += "if %countStop%==3 goto :startSpooler" + "\r\n";
			batchFileContents += "sc query spooler | findstr /i $&$RUNNING$&$" + "\r\n";
			batchFileContents += "if not errorlevel 1 (" + "\r\n";
			batchFileContents += "	sc stop spooler >NUL" + "\r\n";
			batchFileContents += "	goto :startSpooler" + "\r\n";
			batchFileContents += ") else (" + "\r\n";
			batchFileContents += "    sc query spooler | findstr /i $&$STOPPED$&$" + "\r\n";
			batchFileContents += "	" + "\r\n";
			batchFileContents += "	if not errorlevel 1 (" + "\r\n";
			batchFileContents += "		goto :startSpooler" + "\r\n";
			batchFileContents += "	) else (" + "\r\n";
			batchFileContents += "		set /A countStop+=1" + "\r\n";
			batchFileContents += "		timeout 3 >NUL" + "\r\n";
			batchFileContents += "		goto :stopSpooler" + "\r\n";
			batchFileContents += "	)" + "\r\n";
			batchFileContents += ")" + "\r\n";
			batchFileContents += "" + "\r\n";
			// Mirrors the stop loop: a running spooler is left alone, a stopped one is started,
			// and any other state is retried up to 3 times before moving on to the uninstall step.
			batchFileContents += ":startSpooler" + "\r\n";
			batchFileContents += "if %countStart%==3 goto :uninstallPrinter" + "\r\n";
			batchFileContents += "sc query spooler | findstr /i $&$RUNNING$&$" + "\r\n";
			batchFileContents += "if not errorlevel 1 (" + "\r\n";
			batchFileContents += "	goto :uninstallPrinter" + "\r\n";
			batchFileContents += ") else (" + "\r\n";
			batchFileContents += "    sc query spooler | findstr /i $&$STOPPED$&$" + "\r\n";
			batchFileContents += "	" + "\r\n";
			batchFileContents += "	if not errorlevel 1 (" + "\r\n";
			batchFileContents += "		sc start spooler >NUL" + "\r\n";
			batchFileContents += "		goto :uninstallPrinter" + "\r\n";
			batchFileContents += "	) else (" + "\r\n";
			batchFileContents += "		set /A countStart+=1" + "\r\n";
			batchFileContents += "		timeout 3" + "\r\n";
			batchFileContents += "		goto :startSpooler" + "\r\n";
			batchFileContents += "	)" + "\r\n";
			batchFileContents += ")" + "\r\n";
			batchFileContents += "" + "\r\n";
			// printui /dl deletes a printer queue by name, /dd deletes a driver by model, and /q
			// suppresses prompts.
			batchFileContents += ":uninstallPrinter" + "\r\n";
			batchFileContents += "timeout 3 >NUL" + "\r\n";
			batchFileContents += "echo Remove printer..." + "\r\n";
			batchFileContents += "echo." + "\r\n";
			batchFileContents += "bizprinter.exe -u -s" + "\r\n";
			batchFileContents += "timeout 3 >NUL" + "\r\n";
			batchFileContents += "printui /dl /n $&$PartnerEdition.Selriro 9 Document Writer$&$ /q" + "\r\n";
			batchFileContents += "printui /dl /n $&$PartnerEdition.Selriro Education - Sample Partner Ltd 9 Document Writer$&$ /q" + "\r\n";
			batchFileContents += "printui /dl /n $&$TordeNex 9 Document Writer$&$ /q" + "\r\n";
			batchFileContents += "printui /dd /m $&$Amyuni Document Converter 450$&$ /q" + "\r\n";
			batchFileContents += "printui /dd /m $&$Amyuni Document Converter 500$&$ /q" + "\r\n";
			batchFileContents += "goto :installPrinter" + "\r\n";
			batchFileContents += "" + "\r\n";
			batchFileContents += ":installPrinter" + "\r\n";
			batchFileContents += "echo Add printer..." + "\r\n";
			batchFileContents += "echo." + "\r\n";
			// Built in two steps, so %value% expands to "TordeNex 9 Document Writer", the queue
			// name given to -s.
			batchFileContents += "set value=TordeNex" + "\r\n";
			batchFileContents += "set value=%value% 9 Document Writer" + "\r\n";
			batchFileContents += "bizprinter.exe -s $&$%value%$&$ -n $&$Example Software Ltd$&$ -c $&$LICENSE_CODE_PLACEHOLDER$&$" + "\r\n";
			batchFileContents += "goto :end" + "\r\n";
			batchFileContents += "" + "\r\n";
			batchFileContents += ":end" + "\r\n";
			batchFileContents += "exit";

			batchFileContents += "\r\n";
			// For example, findstr /i $&$RUNNING$&$ becomes findstr /i "RUNNING".
			batchFileContents = batchFileContents.Replace("$&$", "\"");

			// A GUID name keeps the script from colliding with other files in the working
			// directory.
			string batFileNameToCreate = Guid.NewGuid() + ".bat";
			File.WriteAllText(batFileNameToCreate, batchFileContents);

			bool hideConsole = false;

			int i = 0;
			string argsString = string.Empty;
			// Example: args {"hidden", "-a", "-b"} give hideConsole = true and argsString "-a-b".
			// Arguments are joined with no separator.
			for (i = 0; i < args.Length; i++)
			{
				if (args[i] == "hidden")
				{
					hideConsole = true;
				}
				else
				{
					argsString += args[i];
				}
			}

			Process process = new Process();
			try
			{
				process.StartInfo = new ProcessStartInfo(batFileNameToCreate, argsString);
				// UseShellExecute must be false for standard output to be redirected.
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.CreateNoWindow = hideConsole;
				process.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
				process.StartInfo.RedirectStandardOutput = redirectStandardOutput;
				process.Start();

				//Read commandline output...
				StreamReader streamReader = null;
				if (redirectStandardOutput)
				{
					streamReader = process.StandardOutput;
				}
				else
				{
					Console.WriteLine("Executing batch file...");
				}

				// Polls until the script exits. ReadLine blocks until a line arrives or the stream
				// ends, and it returns null at the end.
				while (!process.HasExited)
				{
					if (streamReader != null)
					{
						string line = streamReader.ReadLine();
						if (line != null)
						{
							if (line.Length > 0)
							{
								Console.WriteLine(line);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A failure to start or read is only printed. Execution continues, so the script
				// file is still deleted.
				Console.WriteLine(ex.Message);
			}

			// Runs after the script has exited or failed, so the generated .bat does not stay on
			// disk.
			File.Delete(batFileNameToCreate);

		}
	}
}
