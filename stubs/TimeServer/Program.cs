// Stand-in for the time server (NTP) that Utils.GetNetworkTime asks: answers each SNTP request
// with this machine's clock until Enter is pressed (or the process is stopped). Port 123 needs
// root (or the capability to bind low ports).
//   TimeServer.exe [--address 127.0.0.1] [--port 123]
using System;
using System.Net;
using System.Threading;
using StandIns;

namespace TimeServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            IPAddress address = IPAddress.Parse(StandInServer.Option(args, "--address", "127.0.0.1"));
            int port = int.Parse(StandInServer.Option(args, "--port", "123"));
            using (Server server = new Server(new IPEndPoint(address, port)))
            {
                server.Start();
                Console.WriteLine("time server stand-in at udp://" + address + ":" + port + " (answers with this machine's clock)");
                if (Console.IsInputRedirected)
                    Thread.Sleep(Timeout.Infinite);
                else
                    Console.ReadLine();
            }
            return 0;
        }
    }
}
