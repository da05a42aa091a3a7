/*
 * Holds a username and password as a data contract whose two members a DataContract serializer
 * writes.
 */
using System.Runtime.Serialization;

namespace BrivoLix.Model.Authentication
{
    [DataContract(Name = "GetTokenRequest", Namespace = "http://www.dialer-partner.example/WS/Dialer1.0")]
    public class GetTokenRequest
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }
    }
}
