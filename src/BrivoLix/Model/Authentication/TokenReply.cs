/*
 * Data contract for a token reply carrying a status, an expiration kept as plain text, and the
 * token string.
 */
using BrivoLix.Models;
using BrivoLix.Types;
using System.Runtime.Serialization;

namespace BrivoLix.Model.Authentication
{
    [DataContract(Name = "TokenReply", Namespace = "http://www.dialer-partner.example/WS/Dialer1.0")]
    public class TokenReply
    {
        [DataMember]
        public Status status { get; set; }
        [DataMember]
        public string expiration { get; set; }
        [DataMember]
        public string token { get; set; }
    }
}
