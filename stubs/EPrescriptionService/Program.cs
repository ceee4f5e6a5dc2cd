// Stand-in for the national e-prescription service and the tax authority's invoice service
// (myDATA): runs the server until Enter is pressed (or the process is stopped).
//   EPrescriptionService.exe [--url http://127.0.0.1:8731/] [--data <folder holding store.xml>]
using System;
using System.IO;
using System.Threading;

namespace EPrescriptionService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = "http://127.0.0.1:8731/";
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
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
                Console.WriteLine("e-prescription stand-in at " + url + " (myDATA at " + url.TrimEnd('/') + "/mydata/), data in " + data);
                if (Console.IsInputRedirected)
                    Thread.Sleep(Timeout.Infinite);
                else
                    Console.ReadLine();
            }
            return 0;
        }
    }
}
