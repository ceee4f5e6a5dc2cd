// Stand-in for the time server (NTP): an SNTP server (RFC 4330) on one UDP address. Each client
// request (mode 3, 48 bytes or more) is answered with a server reply (mode 4, stratum 1, reference
// "LOCL") whose receive and transmit timestamps are this machine's clock read at that request, and
// whose originate timestamp is the request's transmit timestamp. Other packets are dropped.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TimeServer
{
    public class Server : IDisposable
    {
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly UdpClient client;

        /// <summary>Binds the address and port (e.g. 127.0.0.1:123).</summary>
        public Server(IPEndPoint endPoint)
        {
            client = new UdpClient(endPoint);
        }

        public void Start()
        {
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    IPEndPoint remote = null;
                    byte[] request;
                    try { request = client.Receive(ref remote); }
                    catch (SocketException) { continue; }
                    catch (ObjectDisposedException) { return; }
                    if (request.Length < 48 || (request[0] & 0x07) != 3)
                        continue;
                    byte[] reply = Reply(request);
                    try { client.Send(reply, reply.Length, remote); }
                    catch (SocketException) { }
                    catch (ObjectDisposedException) { return; }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            client.Close();
        }

        private static byte[] Reply(byte[] request)
        {
            DateTime received = DateTime.UtcNow;
            byte[] reply = new byte[48];
            reply[0] = (byte)((request[0] & 0x38) | 4); // no leap warning, the request's version, server mode
            reply[1] = 1; // stratum 1: a reference clock, this machine's
            reply[2] = request[2]; // poll interval
            reply[3] = 0xEC; // precision: 2^-20 seconds
            reply[12] = (byte)'L'; reply[13] = (byte)'O'; reply[14] = (byte)'C'; reply[15] = (byte)'L';
            Timestamp(reply, 16, received); // reference
            Array.Copy(request, 40, reply, 24, 8); // originate: the client's transmit time
            Timestamp(reply, 32, received); // receive
            Timestamp(reply, 40, DateTime.UtcNow); // transmit
            return reply;
        }

        /// <summary>Writes the time at the offset: seconds and fraction since 1900, big-endian.</summary>
        private static void Timestamp(byte[] packet, int offset, DateTime time)
        {
            long ticks = (time - Epoch).Ticks;
            ulong value = ((ulong)(ticks / TimeSpan.TicksPerSecond) << 32) | (ulong)((ticks % TimeSpan.TicksPerSecond << 32) / TimeSpan.TicksPerSecond);
            for (int i = 0; i < 8; i++)
                packet[offset + i] = (byte)(value >> (56 - 8 * i));
        }
    }
}
