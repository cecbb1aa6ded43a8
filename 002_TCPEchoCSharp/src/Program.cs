/*
 * A TCP echo server on port 8000 listens on all IPv4 interfaces and serves one client at a time,
 * sending back each received chunk until that client closes, then accepting the next. A setup
 * failure exits with the socket error code, while an error with one client only closes that
 * client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TCPEchoCSharp
{
    class Program
    {
        /// <summary>
        /// A message longer than 32 bytes is read and echoed over several Receive calls, so 40
        /// bytes go back as 32 then 8.
        /// </summary>
        private const int sizeBuf = 32;             // Size of receive buffer
        private const int BACKLOG = 5;              // Outstanding connection queue max size

        static void Main(string[] args)
        {
            int port = 8000;

            Socket servSock = null;                 // Socket descriptor for server
            try
            {
                servSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                servSock.Bind(new IPEndPoint(IPAddress.Any, port));
                servSock.Listen(BACKLOG);
            }
            catch (SocketException e)
            {
                Console.WriteLine(e.ErrorCode + ": " + e.Message);
                Environment.Exit(e.ErrorCode);
            }

            // One buffer is reused for every client, since clients are served one after another.
            byte[] rcvBuffer = new byte[sizeBuf];

            for (; ; )                              // Run forever
            {
                Socket clntSock = null;
                int recvMsgSize;

                try
                {
                    clntSock = servSock.Accept();   // Get client connection
                    Console.WriteLine("Accepted: " + clntSock.RemoteEndPoint);
                    while ((recvMsgSize = clntSock.Receive(rcvBuffer, 0, rcvBuffer.Length, SocketFlags.None)) > 0)
                    {   // Zero indicates connection closed		
                        // The ASCII decoding is only for the log, and the echo sends the raw
                        // bytes.
                        Console.WriteLine("Received: " + Encoding.ASCII.GetString(rcvBuffer, 0, recvMsgSize));
                        // Only recvMsgSize bytes are sent, so leftover bytes from an earlier,
                        // longer read never go back.
                        clntSock.Send(rcvBuffer, 0, recvMsgSize, SocketFlags.None);
                    }
                    Console.WriteLine("Closed");
                    clntSock.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    // clntSock is still null if Accept itself threw.
                    clntSock?.Close();
                }
            }
        }
    }
}
