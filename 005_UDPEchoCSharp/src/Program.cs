/*
 * Echoes UDP datagrams on port 8000: prints each sender's address and ASCII text, then returns the
 * same bytes to that sender, forever.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace UDPEchoCSharp
{
    class Program
    {
        static void Main(string[] args)
        {
            int port = 8000;
            UdpClient client = null;

            // UdpClient等で取得できるエラーコード

            // ポートをバインドする
            try
            {
                client = new UdpClient(port);
            }
            catch (SocketException e)
            {
                Console.WriteLine(e.ErrorCode + ": " + e.Message);
                // Exits with the socket error code when binding fails, so the loop never runs with
                // a null client.
                Environment.Exit(e.ErrorCode);
            }

            // Receive overwrites this placeholder with each sender's endpoint, which Send reuses
            // as the reply address.
            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                try
                {
                    // クライアントからデータを受信する
                    byte[] receivedBytes = client.Receive(ref remoteEP);

                    // 受信データを表示する
                    Console.Write(remoteEP.Address + ": ");
                    Console.WriteLine(Encoding.ASCII.GetString(receivedBytes, 0, receivedBytes.Length));

                    // クライアントに受信データを送る
                    client.Send(receivedBytes, receivedBytes.Length, remoteEP);
                }
                catch (SocketException e)
                {
                    // A failed receive or send is logged and the loop continues.
                    Console.WriteLine(e.ErrorCode + ": " + e.Message);
                }
            }
        }
    }
}
