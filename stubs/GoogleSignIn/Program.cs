// Stand-in for Google's sign-in of the Drive export: runs the server until Enter is pressed (or
// the process is stopped).
//   GoogleSignIn.exe [--url http://127.0.0.1:8737/] [--email doctor@example.org]
using System;
using System.Threading;

namespace GoogleSignIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = "http://127.0.0.1:8737/";
            string email = "doctor@example.org";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--url")
                    url = args[i + 1];
                else if (args[i] == "--email")
                    email = args[i + 1];
            }
            using (Server server = new Server(url, email))
            {
                server.Start();
                Console.WriteLine("Google sign-in stand-in at " + url + " for " + email);
                if (Console.IsInputRedirected)
                    Thread.Sleep(Timeout.Infinite);
                else
                    Console.ReadLine();
            }
            return 0;
        }
    }
}
