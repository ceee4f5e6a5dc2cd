// Stand-in for Google's sign-in of the Drive export: runs the server until Enter is pressed (or
// the process is stopped).
//   GoogleSignIn.exe [--url http://127.0.0.1:8737/] [--email doctor@example.org]
using System;

namespace GoogleSignIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = StandIns.StandInServer.Option(args, "--url", "http://127.0.0.1:8737/");
            string email = StandIns.StandInServer.Option(args, "--email", "doctor@example.org");
            using (Server server = new Server(url, email))
                server.Run("Google sign-in stand-in at " + url + " for " + email);
            return 0;
        }
    }
}
