// Stand-in for the vendor and partner web services: runs the server until Enter is pressed (or
// the process is stopped).
//   VendorServices.exe [--url http://127.0.0.1:8732/] [--data <folder holding news.xml>]

namespace VendorServices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = StandIns.StandInServer.Option(args, "--url", "http://127.0.0.1:8732/");
            using (Server server = new Server(url, StandIns.StandInServer.Option(args, "--data", null)))
                server.Run("vendor services stand-in at " + url);
            return 0;
        }
    }
}
