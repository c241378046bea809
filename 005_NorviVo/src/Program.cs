using System;
using System.Linq;

namespace NorviVo
{
    /// <summary>
    /// The start, as the FTX scheduler made it: the job's parameters in the order of
    /// ClassEClientJob1's constructor (jobNr jobCode jobDetail contractXml filename modemIniString bc
    /// logPath dbPath logFileFullPath ftxInstallPath), and anywhere among them the language as
    /// "-1=de|en|fr|it".
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string[] p = args.Where(a => !a.StartsWith("-1=")).ToArray();
            if (p.Length != 11)
            {
                Console.Error.WriteLine("NorviVo.exe jobNr jobCode jobDetail contractXml filename modemIniString bc logPath dbPath logFileFullPath ftxInstallPath [-1=de|en|fr|it]");
                Environment.Exit(2);
            }

            new ClassEClientJob1(int.Parse(p[0]), int.Parse(p[1]), p[2], p[3], p[4], p[5], int.Parse(p[6]), p[7], p[8], p[9], p[10]).Execute(true, true, 1);
        }
    }
}
