// Starts the yellowworld B2B stand-in (see YellowworldServer.cs) for a person:
//   Yellowworld.exe [--port N] [--address URL] [--user NAME:PASSWORD]... [--data FOLDER]
using System;
using System.Collections.Generic;
using System.Threading;

namespace Yellowworld
{
    /// <summary>
    /// Reads options in pairs, printing the usage line at an unknown one, loads the optional data
    /// folder, starts the server and runs until Enter, or forever once input is closed.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 0;
            string address = YellowworldServer.DefaultAddress;
            string data = null;
            Dictionary<string, string> users = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--address": address = args[i + 1]; break;
                    case "--data": data = args[i + 1]; break;
                    case "--user":
                        string[] user = args[i + 1].Split(new[] { ':' }, 2);
                        users[user[0]] = user.Length > 1 ? user[1] : "";
                        break;
                    default:
                        Console.WriteLine("Usage: Yellowworld.exe [--port N] [--address URL] [--user NAME:PASSWORD]... [--data FOLDER]");
                        return;
                }
            }
            using (YellowworldServer server = new YellowworldServer(users, port, address))
            {
                if (data != null)
                    server.Load(data);
                server.Start();
                Console.WriteLine("Via (Url):   " + server.Url + "{BillerDownloadServices|UploadInvoice|DownloadInvoice}.asmx");
                Console.WriteLine("Destination: " + server.Address + "{BillerDownloadServices|UploadInvoice|DownloadInvoice}.asmx");
                Console.WriteLine(server.Files.Count + " files loaded, " + users.Count + " users. Press Enter to stop.");
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
