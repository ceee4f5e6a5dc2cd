// Stand-in for the licence service and the portable sign-in service: runs the server, which
// refuses every request, until Enter is pressed (or the process is stopped).
//   LicenseService.exe [--url http://127.0.0.1:8733/]
using System;
using System.Threading;

namespace LicenseService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = "http://127.0.0.1:8733/";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--url")
                    url = args[i + 1];
            }
            using (Server server = new Server(url))
            {
                server.Start();
                Console.WriteLine("licence service stand-in at " + url + " (refuses every request)");
                if (Console.IsInputRedirected)
                    Thread.Sleep(Timeout.Infinite);
                else
                    Console.ReadLine();
            }
            return 0;
        }
    }
}
