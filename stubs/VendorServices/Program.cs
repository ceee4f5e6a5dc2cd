// Stand-in for the vendor and partner web services: runs the server until Enter is pressed (or
// the process is stopped).
//   VendorServices.exe [--url http://127.0.0.1:8732/] [--data <folder holding news.xml>]
using System;
using System.Threading;

namespace VendorServices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = "http://127.0.0.1:8732/";
            string data = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--url")
                    url = args[i + 1];
                else if (args[i] == "--data")
                    data = args[i + 1];
            }
            using (Server server = new Server(url, data))
            {
                server.Start();
                Console.WriteLine("vendor services stand-in at " + url);
                if (Console.IsInputRedirected)
                    Thread.Sleep(Timeout.Infinite);
                else
                    Console.ReadLine();
            }
            return 0;
        }
    }
}
