// Start of the EBICS bank stand-in (see EbicsBankServer.cs) for a person:
//   EbicsBank.exe [port] [folder] [host id] [partner id:user id ...]
// (defaults 2534, ./ebicsbank, CSEBICS; the bank's subscribers are set up from the arguments). It
// prints its URL, the hashes of its keys (its letter) and what it does, and serves until Enter.
// Files to download go into <folder>/download/<order type>/; uploads land in <folder>/upload/.
using System;
using System.Linq;
using System.Threading;

namespace EbicsBank
{
    static class Program
    {
        static void Main(string[] args)
        {
            var bank = new EbicsBankServer(args.Length > 1 ? args[1] : "ebicsbank", args.Length > 2 ? args[2] : "CSEBICS");
            foreach (string[] subscriber in args.Skip(3).Select(a => a.Split(':')))
            {
                bank.AddSubscriber(subscriber[0], subscriber[1]);
            }

            bank.Log = Console.WriteLine;
            bank.Start(args.Length > 0 ? int.Parse(args[0]) : 2534);
            Console.WriteLine("EBICS bank stand-in at " + bank.Url);
            Console.WriteLine("Hash of its authentication key (X002): " + bank.AuthKeyHash);
            Console.WriteLine("Hash of its encryption key (E002):     " + bank.EncryptionKeyHash);
            Console.WriteLine("Enter stops it.");
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }

            bank.Dispose();
        }
    }
}
