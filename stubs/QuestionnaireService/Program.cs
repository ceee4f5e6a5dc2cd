// Stand-in for the patients' self-monitoring questionnaire service: runs the server until Enter is pressed
// (or the process is stopped).
//   QuestionnaireService.exe [--url http://127.0.0.1:8736/mobileapps/api/question/] [--data <folder>]
using System;
using System.IO;

namespace QuestionnaireService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = StandIns.StandInServer.Option(args, "--url", "http://127.0.0.1:8736/mobileapps/api/question/");
            string data = StandIns.StandInServer.Option(args, "--data", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            Directory.CreateDirectory(data);
            using (Server server = new Server(url, data))
                server.Run("questionnaire service stand-in at " + url + ", data in " + data);
            return 0;
        }
    }
}
