// Stand-in for the CardDAV server of the caller-ID export: runs the server until Enter is pressed
// (or the process is stopped).
//   CardDavServer.exe [--url http://127.0.0.1:8735/dav.php/addressbooks/] [--data <folder holding accounts.txt>]
using System;
using System.IO;
using System.Threading;

namespace CardDavServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = "http://127.0.0.1:8735/dav.php/addressbooks/";
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--url")
                    url = args[i + 1];
                else if (args[i] == "--data")
                    data = args[i + 1];
            }
            Directory.CreateDirectory(data);
            using (Server server = new Server(url, data))
            {
                server.Start();
                Console.WriteLine("CardDAV stand-in at " + url + ", accounts in " + Path.Combine(data, "accounts.txt"));
                if (Console.IsInputRedirected)
                    Thread.Sleep(Timeout.Infinite);
                else
                    Console.ReadLine();
            }
            return 0;
        }
    }
}
