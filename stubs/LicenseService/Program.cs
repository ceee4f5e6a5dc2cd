// Stand-in for the licence service and the portable sign-in service: runs the server, which
// refuses every request, until Enter is pressed (or the process is stopped).
//   LicenseService.exe [--url http://127.0.0.1:8733/]
using System;

namespace LicenseService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = StandIns.StandInServer.Option(args, "--url", "http://127.0.0.1:8733/");
            using (Server server = new Server(url))
                server.Run("licence service stand-in at " + url + " (refuses every request)");
            return 0;
        }
    }
}
