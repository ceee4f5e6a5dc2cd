// Stand-in for the national e-prescription service and the tax authority's invoice service
// (myDATA): runs the server until Enter is pressed (or the process is stopped).
//   EPrescriptionService.exe [--url http://127.0.0.1:8731/] [--data <folder holding store.xml>]
using System;
using System.IO;

namespace EPrescriptionService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = StandIns.StandInServer.Option(args, "--url", "http://127.0.0.1:8731/");
            string data = StandIns.StandInServer.Option(args, "--data", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            using (Server server = new Server(url, data))
                server.Run("e-prescription stand-in at " + url + " (myDATA at " + url.TrimEnd('/') + "/mydata/), data in " + data);
            return 0;
        }
    }
}
