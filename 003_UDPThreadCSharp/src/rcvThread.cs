/*
 * Runs an echo loop on its own thread. Each datagram is received, logged as ASCII through the
 * shared logger, and sent back to its sender. Socket errors are logged and the loop continues.
 */
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace UDPThreadCSharp
{
    class rcvThread
    {
        public const int BUFSIZE = 32;

        private UdpClient clntSock;
		private ConsoleLogger logger;
		private IPEndPoint remoteEndPoint;

		public rcvThread(UdpClient clntSock, IPEndPoint remoteEndPoint, ConsoleLogger logger)
		{
			this.clntSock = clntSock;
			this.remoteEndPoint = remoteEndPoint;
			this.logger = logger;
		}

		public void run()
        {
			logger.print("スレッドスタート");

            while (true)
            {
                try
                {
					byte[] buf = new byte[BUFSIZE];
					try
					{
						// Blocks until a datagram arrives and sets remoteEndPoint to its sender,
						// which the Send below replies to.
						buf = clntSock.Receive(ref remoteEndPoint);

						logger.print("Received: " + Encoding.ASCII.GetString(buf, 0, buf.Length));

						clntSock.Send(buf, buf.Length, remoteEndPoint);

					}
					catch (SocketException e)
					{
						logger.print(e.ErrorCode + ": " + e.Message);
					}
				}
				catch (SocketException e)
					{
						logger.print(e.ErrorCode + ": " + e.Message);
					}

            }
        }
    }
}
