/*
 * Runs RDSService in two ways. DssHostTests starts the host program as a process and reads its
 * console. RDSServiceTests shares one StartedService fixture, which runs the service in this test
 * process with Console redirected into an Output, subscribes to it and connects as the phone.
 * Those tests share the service, its log, its subscriber and its phone stream, so each test
 * depends on the earlier ones having taken their own lines and notifications. InOrder runs them as
 * written, which leaves the ENDCODE test last.
 */
using System;
using System.Net.Sockets;
using System.Text;
using Microsoft.Ccr.Core;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;
using Robotics.RDS;
using Xunit;

namespace Tests
{
    /// <summary>RDSService as the host runs it: started by the host program, the phone a TCP client.</summary>
    public class DssHostTests
    {
        [Fact]
        public void PhoneDisconnectClosesTheSystem()
        {
            using (var host = Output.Run("DssHost"))
            {
                // A phone that connects and closes at once is expected to be logged as a command
                // with time 0 and number 0, followed by the undefined-code line.
                Output.Connect().Close();
                Assert.Equal("iPhone accepted", host.Next());
                Assert.Equal("time = 0", host.Next());
                Assert.Equal("number = 0", host.Next());
                Assert.Equal("undefined code: Syetem CLOSED", host.Next());
            }
        }
    }

    /// <summary>One RDSService, created and started by the runtime stand-in as the host does, and its phone.</summary>
    public class StartedService
    {
        public readonly Output Log = new Output();
        public readonly RDSOperations MainPort;
        public readonly RDSOperations Subscriber = new RDSOperations();
        public readonly Subscribe Subscribe;
        public readonly NetworkStream Phone;

        public StartedService()
        {
            // This must happen before the service is created so that its LogInfo lines, which this
            // stub writes to Console, reach Log; the redirect lasts for the rest of the test
            // process.
            Console.SetOut(Log);
            MainPort = (RDSOperations)DsspServiceBase.CreateAndStart(Type.GetType("Robotics.RDS.RDSService, RoboticsRDS", true));
            Subscribe = new Subscribe(new SubscribeRequestType { NotificationPort = Subscriber });
            // The Subscribe goes in before the phone connects; its response stays on
            // Subscribe.ResponsePort until SubscriberGetsItsResponse takes it.
            MainPort.Post(Subscribe);
            // Connect retries every 200 ms, up to 50 retries, until the service listens.
            Phone = Output.Connect().GetStream();
        }
    }

    public class RDSServiceTests : IClassFixture<StartedService>
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly StartedService service;

        public RDSServiceTests(StartedService service)
        {
            this.service = service;
        }

        /// <summary>
        /// Writes the command and then checks each expected log line in order; when no lines are
        /// given, it only writes.
        /// </summary>
        private void Send(string command, params string[] logged)
        {
            // command.Length serves as the byte count because ASCII gives one byte per character.
            service.Phone.Write(Encoding.ASCII.GetBytes(command), 0, command.Length);
            foreach (var line in logged)
                Assert.Equal(line, service.Log.Next());
        }

        private T Take<T>(PortSet port)
        {
            // Receive gives null on a timeout, so IsType fails both when nothing arrives and when
            // something of the wrong type does.
            return Assert.IsType<T>(port.Receive(Wait));
        }

        [Fact]
        public void StartAcceptsThePhone()
        {
            Assert.Equal("iPhone accepted", service.Log.Next());
        }

        [Fact]
        public void SubscriberGetsItsResponse()
        {
            Take<SubscribeResponseType>(service.Subscribe.ResponsePort);
        }

        [Fact]
        public void PacketCodeSendsForward()
        {
            // A command is 21 characters: the code letter, then two fields right-aligned in 10
            // characters each, "p" + "       180" + "       0.5".
            Send("p       180       0.5", "time = 180", "number = 0.5", "packet accepted");
            var forward = Take<Forward>(service.Subscriber);
            Assert.Equal(180f, forward.Body.Distance);
            Assert.Equal(0.5f, forward.Body.Power);
        }

        [Fact]
        public void RotateCodeSendsRotate()
        {
            Send("q        90       1.5", "time = 90", "number = 1.5", "rotateCode accepted");
            var rotate = Take<Rotate>(service.Subscriber);
            Assert.Equal(90f, rotate.Body.Angle);
            Assert.Equal(1.5f, rotate.Body.AngularVelocity);
        }

        [Fact]
        public void CommandsAreTakenWholeHoweverTheyArrive()
        {
            // Two commands in one write, 42 bytes, must both be parsed.
            Send("p       180       0.5q        90       1.5", "time = 180", "number = 0.5", "packet accepted",
                "time = 90", "number = 1.5", "rotateCode accepted");
            // These 9 bytes are only part of a command, so nothing may be logged within 1 second;
            // the next 12 bytes complete it as "p       200       0.7".
            Send("p       2");
            Assert.Null(service.Log.Next(1));
            Send("00       0.7", "time = 200", "number = 0.7", "packet accepted");
            // Notifications reach the subscriber in the order they were posted: Forward 180,
            // Rotate 90, then Forward with power 0.7.
            Assert.Equal(180f, Take<Forward>(service.Subscriber).Body.Distance);
            Assert.Equal(90f, Take<Rotate>(service.Subscriber).Body.Angle);
            Assert.Equal(0.7f, Take<Forward>(service.Subscriber).Body.Power);
        }

        [Fact]
        public void OtherCodeClosesTheSystem()
        {
            Send("x         1         2", "time = 1", "number = 2", "undefined code: Syetem CLOSED");
        }

        [Fact]
        public void SendMsgSendsTheStateToThePhone()
        {
            // A fresh Forward sets the state that SendMsg is expected to write back to the phone,
            // again as 21 characters.
            Send("p       180       0.5", "time = 180", "number = 0.5", "packet accepted");
            Take<Forward>(service.Subscriber);
            var sendMsg = new SendMsg();
            service.MainPort.Post(sendMsg);
            Assert.Equal("p       180       0.5", Output.Read(service.Phone, 21));
            Take<DefaultUpdateResponseType>(sendMsg.ResponsePort);
        }

        [Fact]
        public void GetAnswersTheState()
        {
            var get = new Get();
            service.MainPort.Post(get);
            // The name is expected to be the initial one, which holds only because
            // ReplaceSetsTheState runs after this test.
            Assert.Equal("fineday", Take<RDSState>(get.ResponsePort).Name);
        }

        [Fact]
        public void ReplaceSetsTheState()
        {
            var state = new RDSState { Name = "rainy", Command = 'r', Distance = 5, Power = 2 };
            var replace = new Replace { Body = state };
            var get = new Get();
            // Replace and Get are posted back to back; the service handles operations in the order
            // posted, so the Get sees the replaced state, and Assert.Same requires the very object
            // that was sent.
            service.MainPort.Post(replace);
            service.MainPort.Post(get);
            Take<DefaultReplaceResponseType>(replace.ResponsePort);
            Assert.Same(state, Take<RDSState>(get.ResponsePort));
        }

        [Fact]
        public void EndCodeStopsTakingPhoneCommands()
        {
            // ENDCODE comes last in order because afterwards a command must produce no log line
            // within 2 seconds, so any later phone test would fail.
            Send("z         0         0", "time = 0", "number = 0", "ENDCODE accepted");
            Send("p       180       0.5");
            Assert.Null(service.Log.Next(2));
        }
    }
}
