using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.Core.Attributes;

namespace Robotics.RDS
{
    /// <summary>
    /// RDS contract class
    /// </summary>
    public sealed class Contract
    {
        /// <summary>
        /// The DSS contract identifier for the service
        /// </summary>
        [DataMember]
        public const string Identifier = "http://schemas.tempuri.org/2011/07/rds.html";
    }
    
    /// <summary>
    /// RDS state
    /// </summary>
    [DataContract]
    public class RDSState
    {
        // Add state variables to maintain in the service
        [DataMember] 
        public string Name { get; set; }

        /// <summary>
        /// Last command code received. The constructor starts it at '\n', and SendMsgHandler writes
        /// it as the first character of the reply.
        /// </summary>
        [DataMember]
        public char Command { get; set; }

        /// <summary>
        /// Sent as the second ten-character field of the reply.
        /// </summary>
        [DataMember]
        public float Distance { get; set; }

        /// <summary>
        /// Sent as the third ten-character field of the reply.
        /// </summary>
        [DataMember]
        public float Power { get; set; }
    }
}
