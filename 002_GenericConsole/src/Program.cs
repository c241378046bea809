/*
 * Writes an embedded batch script to a uniquely named .bat file, runs it as a child process,
 * echoes its standard output to the console, and then deletes the file. The script uses regsvr32
 * to unregister a set of COM libraries and controls. When its first argument is empty or "silent",
 * it then registers them again and registers several assemblies with regasm. The argument "hidden"
 * is taken out of the argument list and instead suppresses the child's console window. Everything
 * runs in one pass through Main, which shares state only through the two static fields.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace GenericConsole
{
    class Program
    {
        /// <summary>
        /// The initial value is replaced at the start of Main before it is ever read.
        /// </summary>
        private static string batchFileContents = "exit";
        /// <summary>
        /// Because this is readonly and true, Main always reads the child's output and echoes it
        /// rather than printing a start message.
        /// </summary>
        private static readonly bool redirectStandardOutput = true;

        static void Main(string[] args)
        {
            // Hardcoded batch file to clean up the unregistration/registration part
            batchFileContents = @"@echo off
echo TordeNex - Unregisters, then registers all DLLs
echo.---------------------------------------------
echo.

:Unregister
echo Unregistration...
echo.

if defined ProgramFiles(x86) (
	%windir%\system32\regsvr32 cdintf64.dll /u /s
)

%windir%\system32\regsvr32 bizinfo.dll /u /s
%windir%\system32\regsvr32 bizapp.dll /u /s
%windir%\system32\regsvr32 cdintf.dll /u /s
%windir%\system32\regsvr32 ctCalendar.ocx /u /s
%windir%\system32\regsvr32 ctDate.ocx /u /s
%windir%\system32\regsvr32 ctLstbar.ocx /u /s 
%windir%\system32\regsvr32 ctMday.ocx /u /S
%windir%\system32\regsvr32 ctNavBar.ocx /u /S
%windir%\system32\regsvr32 ctTree.ocx /u /s
%windir%\system32\regsvr32 duzactx.dll /u /s
%windir%\system32\regsvr32 dzactx.dll /u /s
%windir%\system32\regsvr32 dzstactx.dll /u /s
%windir%\system32\regsvr32 etTT37.ocx /u /s
%windir%\system32\regsvr32 stdvcl32.dll /u /s
%windir%\system32\regsvr32 stdvcl40.dll /u /s
%windir%\system32\regsvr32 mschrt20.ocx /u /s
%windir%\system32\regsvr32 mscomm32.ocx /u /s
%windir%\system32\regsvr32 foxhhelpps9.dll /u /s
%windir%\system32\regsvr32 filer.dll /u /s

if #%1#==## goto register
if #%1#==#silent# goto register
goto end

:Register
echo Registration...
echo.

if defined ProgramFiles(x86) (
	%windir%\system32\regsvr32 cdintf64.dll /s
)

%windir%\system32\regsvr32 bizinfo.dll /s
%windir%\system32\regsvr32 bizapp.dll /s
%windir%\system32\regsvr32 cdintf.dll /s
%windir%\system32\regsvr32 ctCalendar.ocx /s
%windir%\system32\regsvr32 ctDate.ocx /s
%windir%\system32\regsvr32 ctLstbar.ocx /s 
%windir%\system32\regsvr32 ctMday.ocx /S
%windir%\system32\regsvr32 ctNavBar.ocx /S
%windir%\system32\regsvr32 ctTree.ocx /s
%windir%\system32\regsvr32 duzactx.dll /s
%windir%\system32\regsvr32 dzactx.dll /s
%windir%\system32\regsvr32 dzstactx.dll /s
%windir%\system32\regsvr32 etTT37.ocx /s
%windir%\system32\regsvr32 stdvcl32.dll /s
%windir%\system32\regsvr32 stdvcl40.dll /s
%windir%\system32\regsvr32 mschrt20.ocx /s
%windir%\system32\regsvr32 mscomm32.ocx /s
%windir%\system32\regsvr32 foxhhelpps9.dll /s
%windir%\system32\regsvr32 filer.dll /s

foxhhelp9.exe /regserver

%windir%\Microsoft.NET\Framework\v4.0.30319\regasm.exe brilefen.dll /codebase /silent
%windir%\Microsoft.NET\Framework\v2.0.50727\regasm.exe welmelix.dll /codebase /silent
%windir%\Microsoft.NET\Framework\v2.0.50727\regasm.exe selriro_adx.dll /codebase /silent
%windir%\Microsoft.NET\Framework\v2.0.50727\regasm.exe selriro_valbera.dll /codebase /silent
%windir%\Microsoft.NET\Framework\v2.0.50727\regasm.exe CalGoogle.dll /codebase /silent

echo Registration terminated

if #%1#==#silent# goto end
pause

:end
";

            // The trailing line break leaves the final ":end" label on a complete line of its own.
            batchFileContents += Environment.NewLine;

            // Replace "$&$" with quotation marks
            batchFileContents = batchFileContents.Replace("$&$", "\"");

            // Save batch file contents to disk
            String batchFilePath = Guid.NewGuid() + ".bat";
            // The GUID name keeps separate runs from overwriting each other's script. The path is
            // relative, so the file lands in the current working directory.
            System.IO.File.WriteAllText(batchFilePath, batchFileContents);

            // Parse arguments
            bool hidden = false;
            int i = 0;
            String argumentsString = String.Empty;
            // Only "hidden" is consumed here. The rest are joined with spaces, so "silent x"
            // reaches the script as separate arguments, and its checks look only at the first.
            for (i = 0; i < args.Length; i++)
            {
                if (args[i] == "hidden")
                {
                    hidden = true;
                }
                else
                {
                    // For args {"hidden", "silent"}, hidden becomes true and argumentsString
                    // becomes "silent", so the script unregisters, registers and skips its pause.
                    // With no args the string stays empty, and the script runs both phases and
                    // then pauses.
                    argumentsString += (argumentsString.Length > 0 ? " " : String.Empty) + args[i];
                }
            }

            // Initialize external process
            Process p = new Process();

            // Run external process
            try
            {
                p.StartInfo = new System.Diagnostics.ProcessStartInfo(batchFilePath, argumentsString);
                // UseShellExecute has to be false for standard output redirection to be allowed.
                p.StartInfo.UseShellExecute = false;
                // Visibility is set only by this line: passing "hidden" runs the script without a
                // console window.
                p.StartInfo.CreateNoWindow = hidden;
                p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Minimized;
                p.StartInfo.RedirectStandardOutput = redirectStandardOutput;
                p.Start();

                StreamReader outputReader = null;
                if (redirectStandardOutput)
                {
                    outputReader = p.StandardOutput;
                }
                else
                {
                    Console.WriteLine("Executing batch file...");
                }

                // Print output to console, if standard ouput is redirected
                while (!p.HasExited)
                {
                    // The loop runs until the child exits. Each ReadLine waits for a line or for
                    // the end of the stream, and blank lines, such as those the script produces
                    // with "echo.", are not printed.
                    if (outputReader != null)
                    {
                        String line = outputReader.ReadLine();
                        if (line != null && line.Length > 0)
                        {
                            Console.WriteLine(line);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure to start the process or to read its output is reported only by its
                // message. Execution then falls through to the delete below, so the temporary
                // script is still removed.
                Console.WriteLine(e.Message);
            }

            // Delete extracted batch file
            System.IO.File.Delete(batchFilePath);
        }
    }
}
