// Stand-in for the patients' self-monitoring questionnaire service: runs the server until Enter is pressed
// (or the process is stopped).
//   QuestionnaireService.exe [--url http://127.0.0.1:8736/mobileapps/api/question/] [--data <folder>]
using System;
using System.IO;
using System.Threading;

namespace QuestionnaireService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = "http://127.0.0.1:8736/mobileapps/api/question/";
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
                Console.WriteLine("questionnaire service stand-in at " + url + ", data in " + data);
                if (Console.IsInputRedirected)
                    Thread.Sleep(Timeout.Infinite);
                else
                    Console.ReadLine();
            }
            return 0;
        }
    }
}
