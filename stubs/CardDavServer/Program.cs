// Stand-in for the CardDAV server of the caller-ID export: runs the server until Enter is pressed
// (or the process is stopped).
//   CardDavServer.exe [--url http://127.0.0.1:8735/dav.php/addressbooks/] [--data <folder holding accounts.txt>]
using System;
using System.IO;

namespace CardDavServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = StandIns.StandInServer.Option(args, "--url", "http://127.0.0.1:8735/dav.php/addressbooks/");
            string data = StandIns.StandInServer.Option(args, "--data", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            Directory.CreateDirectory(data);
            using (Server server = new Server(url, data))
                server.Run("CardDAV stand-in at " + url + ", accounts in " + Path.Combine(data, "accounts.txt"));
            return 0;
        }
    }
}
