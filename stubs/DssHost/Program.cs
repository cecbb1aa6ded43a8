// Stand-in for the DSS runtime's host, which no registry serves: it loads RDSService as the host
// does, subscribes a console subscriber to it, and runs until stopped.
using System;
using System.Threading;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;
using Robotics.RDS;

namespace DssHost
{
    class Program
    {
        static void Main(string[] args)
        {
            var mainPort = (RDSOperations)DsspServiceBase.CreateAndStart(Type.GetType("Robotics.RDS.RDSService, RoboticsRDS", true));
            var subscriber = new RDSOperations();
            mainPort.Post(new Subscribe(new SubscribeRequestType { NotificationPort = subscriber }));
            while (true)
            {
                var notification = subscriber.Receive(Timeout.InfiniteTimeSpan);
                var forward = notification as Forward;
                var rotate = notification as Rotate;
                if (forward != null)
                    Console.WriteLine("Forward: distance " + forward.Body.Distance + ", power " + forward.Body.Power);
                if (rotate != null)
                    Console.WriteLine("Rotate: angle " + rotate.Body.Angle + ", angular velocity " + rotate.Body.AngularVelocity);
            }
        }
    }
}
