/*
 * Binds a UDP socket to port 8000 and exits with the socket error code if binding fails. It then
 * passes the socket, a wildcard endpoint and a logger to one receive thread.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UDPThreadCSharp
{
    class Program
    {
        static void Main(string[] args)
        {
            int port = 8000;
            UdpClient serverSock = null;

            try
            {
                serverSock = new UdpClient(port);
            }
            catch (SocketException e)
            {
                Console.WriteLine(e.ErrorCode + ": " + e.Message);
                // ソケットインスタンスがnullなのでプログラムを終了する
                System.Environment.Exit(e.ErrorCode);
            }

            // Any address with port 0 matches every sender; Receive replaces it with each sender's
            // endpoint.
            IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
            ConsoleLogger logger = new ConsoleLogger();
            rcvThread rt = new rcvThread(serverSock, remoteEndPoint, logger);
            Thread thread = new Thread(new ThreadStart(rt.run));
            thread.Start();
            
            // Spins forever so Main never returns.
            while (true) {}
        }
    }
}
