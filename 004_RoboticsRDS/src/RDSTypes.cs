/*
 * Defines the messages the RDS service exchanges: the port set it listens on and the request and
 * body types for each operation. SetCommand carries a raw received frame to the command handler,
 * SendMsg triggers a reply to the client, and Replace carries a whole RDSState. Rotate and Forward
 * each carry two numbers and are sent to subscribers as notifications. Each Update operation
 * answers on a port that takes either a default response or a Fault.
 */
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.DsspHttp;
using Microsoft.Dss.ServiceModel.Dssp;
using W3C.Soap;
using Microsoft.Dss.Core.Attributes;

namespace Robotics.RDS
{
    /// <summary>
    /// RDS Main Operations Port
    /// </summary>
    [ServicePort]
    public class RDSOperations : PortSet<DsspDefaultLookup, DsspDefaultDrop, Get, Subscribe,SetCommand,SendMsg,Replace,Rotate,Forward>
    {
    }

	/// <summary>
    /// RDS Get operation
    /// </summary>
    public class Get : Get<GetRequestType, PortSet<RDSState, Fault>>
    {
        /// <summary>
        /// Get answers with an RDSState or a Fault.
        /// </summary>
        public Get()
        {
        }
        public Get(GetRequestType body) : base(body)
        {
        }
        public Get(GetRequestType body, PortSet<RDSState, Fault> responsePort) : base(body, responsePort)
        {
        }
    }

    /// <summary>
    /// RDS Subscribe operation
    /// </summary>
    public class Subscribe : Subscribe<SubscribeRequestType, PortSet<SubscribeResponseType, Fault>>
    {
        /// <summary>
        /// Subscribe requests are handed to the subscription manager, whose subscribers receive the
        /// Forward and Rotate notifications.
        /// </summary>
        public Subscribe()
        {
        }
        public Subscribe(SubscribeRequestType body) : base(body)
        {
        }
        public Subscribe(SubscribeRequestType body, PortSet<SubscribeResponseType, Fault> responsePort) : base(body, responsePort)
        {
        }
    }

    /////////////////////////////////////////////////////
    /// <summary>
    /// RDS Update Update Operation
    /// </summary>
    public class SetCommand : Update<SetCommandBody, PortSet<DefaultUpdateResponseType, Fault>>
    {
        /// <summary>
        /// The parameterless form starts with an empty body whose Command is null; the command
        /// handler reads byte 0 and bytes 1-20, so a posted body needs at least 21 bytes.
        /// </summary>
        public SetCommand() : base(new SetCommandBody()) 
        {
        }
        public SetCommand(byte[] command) : base(new SetCommandBody(command))
        {
        }
    }
    // class to pass paramen to the harder
    [DataContract]
    public class SetCommandBody
    {
        public SetCommandBody(){}

        public SetCommandBody(byte[] command)
        {
            // The array is stored as given, not copied, which is why the reader allocates a new
            // one for each frame.
            Command = command;
        }

        [DataMember] 
        public byte[] Command { get; set;}
    }

    /////////////////////
    /// THIS CLASS Will Send Message!
    /// <summary>
    /// RDS Update Update Operation
    /// </summary>
    public class SendMsg : Update<SendMsgBody, PortSet<DefaultUpdateResponseType, Fault>>
    {
        public SendMsg() : base(new SendMsgBody()) 
        {
        }
        public SendMsg(string msg) : base(new SendMsgBody(msg))
        {
        }
    }
    // class to pass paramen to the harder
    [DataContract]
    public class SendMsgBody
    {
        public SendMsgBody()
        {
        }

        public SendMsgBody(string str)
        {
            msgstr=str;
        }

        [DataMember]
        public string msgstr { get; set; }
    }

    /// <summary>
    /// Send rotate data Operation
    /// </summary>
    public class Rotate : Update<RotateBody, PortSet<DefaultUpdateResponseType, Fault>>
    {
        public Rotate() : base(new RotateBody()) 
        {
        }
        /// <summary>
        /// Built from a 'q' frame: the frame's first number becomes Angle and the second becomes
        /// AngularVelocity.
        /// </summary>
        public Rotate(float angle,float angularVelocity) : base(new RotateBody(angle,angularVelocity))
        {
        }
    }
    // class to pass paramen to the harder
    [DataContract]
    public class RotateBody
    {
        /// <summary>
        /// A parameterless constructor lets the body be created empty, for instance when it is
        /// deserialized.
        /// </summary>
        public RotateBody(){}

        public RotateBody(float angle, float angularVelocity)
        {
            Angle = angle;
            AngularVelocity = angularVelocity;
        }

        [DataMember]
        public float Angle { get; set; }
        [DataMember]
        public float AngularVelocity { get; set; }
        
    }

    /// <summary>
    /// Send forward data Operation
    /// </summary>
    public class Forward : Update<ForwardBody, PortSet<DefaultUpdateResponseType, Fault>>
    {
        public Forward() : base(new ForwardBody()) 
        {
        }
        /// <summary>
        /// Built from a 'p' frame: the frame's first number becomes Distance and the second becomes
        /// Power, so '        12' and '         3' give Distance 12 and Power 3.
        /// </summary>
        public Forward(float distance,float power) : base(new ForwardBody(distance,power))
        {
        }
    }
    // class to pass paramen to the harder
    [DataContract]
    public class ForwardBody
    {
        public ForwardBody(){}

        public ForwardBody(float distance, float power)
        {
            Distance = distance;
            Power = power;
        }

        [DataMember]
        public float Distance { get; set; }
        [DataMember]
        public float Power { get; set; }
        
    }

    /// <summary>
    /// RDS Replace Operation
    /// </summary>
    public class Replace : Replace<RDSState, PortSet<DefaultReplaceResponseType, Fault>>
    {
    }
}
