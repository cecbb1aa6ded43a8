/*
 * Runs a robot-control service that accepts one TCP client on port 8000, reads fixed 21-character
 * command frames from it on a separate thread, and turns each frame into a SetCommand message on
 * the service's own port. The SetCommand handler decodes the frame. For the forward and rotate
 * codes it sends Forward or Rotate notifications to subscribers, and the shutdown code stops the
 * reader and closes the socket. SendMsg writes the current state back to the same client in the
 * same frame layout, and Replace swaps in a new state for later sends. Start must finish accepting
 * the client before base.Start activates the handlers that use the socket.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;
using Microsoft.Dss.Services.SubscriptionManager;
using W3C.Soap;

namespace Robotics.RDS
{
    [Contract(Contract.Identifier)]
    [DisplayName("RDS")]
    [Description("RDS service (no description provided)")]
    class RDSService : DsspServiceBase
    {
        /// <summary>
        /// Size of each buffer; it is larger than the 21-byte frame, so bytes 1 to 20 read by the
        /// command handler stay in range.
        /// </summary>
        private const int BUFSIZE = 32;

        private const int servPort = 8000;

        //struct of Code
        private const char openCode = 'i';
        private const char packetCode = 'p';
        private const char rotateCode = 'q';
        private const char shutdownCode = 'z';

        private Socket clntSock;
        private Thread thread;
        private byte[] rcvBuffer = new byte[BUFSIZE];

        [ServiceState]
        private RDSState _state = new RDSState();
        
        [ServicePort("/RDS", AllowMultipleInstances = true)]
        private RDSOperations _mainPort = new RDSOperations();
        
        [SubscriptionManagerPartner]
        private SubscriptionManagerPort _submgrPort = new SubscriptionManagerPort();

        public RDSService(DsspServiceCreationPort creationPort) : base(creationPort) 
        {
            _state.Name = "fineday";
            _state.Command = '\n';
            _state.Distance = 180;
            _state.Power = 0.5f;
        }

        protected override void Start()
        {
            // Start blocks here until one client connects; stopping the listener right after means
            // later clients are not accepted and only this socket is served.
            TcpListener tcpServer = new TcpListener(IPAddress.Any, servPort);
            tcpServer.Start();
            clntSock = tcpServer.AcceptSocket();
            tcpServer.Stop();
            LogInfo("iPhone accepted");

            // The reader runs on its own thread because Receive blocks; it hands frames to the
            // handlers only by posting them to _mainPort.
            receiveTCP receiver = new receiveTCP(clntSock,_mainPort);
            thread = new Thread(new ThreadStart(receiver.receiveMsg));
            thread.Start();
            base.Start();
        }
        [ServiceHandler]
        public void SubscribeHandler(Subscribe subscribe)
        {
            base.SubscribeHelper(_submgrPort, subscribe.Body, subscribe.ResponsePort);
        }

      
        /// <summary>
        /// Exclusive, like SendMsg and Replace, so these handlers never run at the same time and
        /// never overlap on _state, rcvBuffer or the socket.
        /// </summary>
        [ServiceHandler(ServiceHandlerBehavior.Exclusive)]
        public IEnumerator<ITask> SetCommandHandler(SetCommand setCommand)
        {
            rcvBuffer = setCommand.Body.Command;

            // Frame layout: byte 0 is the code, bytes 1-10 and 11-20 are numbers as text. For 'p',
            // '        12', '         3' this reads time 12 and number 3 and sends Forward(12, 3);
            // a field that fails to parse gives 0.
            char CommandType = (char)rcvBuffer[0];
            _state.Command=CommandType;

            string timestr = Encoding.ASCII.GetString(rcvBuffer, 1, 10);
            float.TryParse(timestr, out float time);
            LogInfo("time = " + time);  
 
            string numberstr = Encoding.ASCII.GetString(rcvBuffer, 11, 10);
            float.TryParse(numberstr, out float number);
            LogInfo("number = " + number);  


            switch (CommandType)
            {
                // Any other code, including the 'e' the reader posts when a frame is cut short, is
                // only logged.
                default:
                    LogInfo("undefined code: Syetem CLOSED");
                    break;

                case packetCode:
                    LogInfo("packet accepted");
                    SendNotification(_submgrPort, new Forward(time, number));
                    break;

                case rotateCode:
                    LogInfo("rotateCode accepted");
                    SendNotification(_submgrPort, new Rotate(time, number));
                    break;

                case shutdownCode:
                    LogInfo("ENDCODE accepted");
                    // Stops the reader before closing the socket, so no further frames are read
                    // from it.
                    thread.Abort();
                    clntSock.Close();
                    break;
 

            }
            setCommand.ResponsePort.Post(DefaultUpdateResponseType.Instance);
            yield break;
        }


        [ServiceHandler(ServiceHandlerBehavior.Exclusive)]
        public IEnumerator<ITask> SendMsgHandler(SendMsg sendMsg)
        {
            // Builds a reply in the same layout: the command, then distance and power
            // right-aligned in 10 characters each, e.g. '       180' for the default distance.
            // Alignment pads but never truncates, so a number longer than 10 characters makes the
            // frame longer.
            string msg = string.Format("{0,1}{1,10}{2,10}", _state.Command, _state.Distance, _state.Power);
            rcvBuffer = Encoding.ASCII.GetBytes(msg); 
            clntSock.Send(rcvBuffer, 0, rcvBuffer.Length, SocketFlags.None);
            sendMsg.ResponsePort.Post(DefaultUpdateResponseType.Instance);
            yield break;
        }

        [ServiceHandler(ServiceHandlerBehavior.Exclusive)]
        public IEnumerator<ITask> ReplaceHandler(Replace replace)
        {
            // The whole state is replaced, so the next SendMsg sends the new command, distance and
            // power.
            _state = replace.Body;
            replace.ResponsePort.Post(DefaultReplaceResponseType.Instance);
            yield break;
        }
    }

    /// <summary>
    /// enable the server to receive tcp message and pass it when received
    /// </summary>
    class receiveTCP
    {
        public const int BUFSIZE = 32;
        public const int CMDSIZE = 21; // a code, then two numbers of 10 characters each
        private const char errorCode = 'e';
        public Socket clntSock;
        public RDSOperations mainport;

        public receiveTCP(Socket clntSock, RDSOperations mainport)
        {
            this.clntSock = clntSock;
            this.mainport = mainport;
        }

        public void receiveMsg()
        {
            while (true)
            {
                // A new array is used for each frame because the posted SetCommand keeps a
                // reference to it and is handled later; reusing one array would let the next read
                // overwrite a frame that is still queued.
                byte[] temRcvBuffer = new byte[BUFSIZE];
                int recvMsgSize = 0;
                int bytesRcvd;
                
                // Each Receive asks only for what the frame still lacks, so bytes of the next
                // frame stay in the socket; after 8 bytes it asks for 13. A return of 0 means the
                // client closed the connection.
                while (recvMsgSize < CMDSIZE && (bytesRcvd = clntSock.Receive(temRcvBuffer, recvMsgSize, CMDSIZE - recvMsgSize, SocketFlags.None)) > 0)
                    recvMsgSize += bytesRcvd;
                if (recvMsgSize == CMDSIZE)
                {
                    mainport.Post(new SetCommand(temRcvBuffer));
                }
                else
                {
                    // A short read is reported as an 'e' frame, which the handler only logs, and
                    // the reader then closes the socket and ends its loop.
                    temRcvBuffer[0] = (byte)errorCode;
                    temRcvBuffer[1] = 0;
                    mainport.Post(new SetCommand(temRcvBuffer));
                    clntSock.Close();
                    break;
                }
                
            }           
        }
    }
}
