// Stand-in for the Novell.Directory.Ldap.NETStandard package, which no registry here serves: the members Token
// calls, handing on to System.DirectoryServices.Protocols for a real LDAP v3 simple bind.
using System.DirectoryServices.Protocols;
using System.Net;

namespace Novell.Directory.Ldap
{
    public class LdapConnection : IDisposable
    {
        private System.DirectoryServices.Protocols.LdapConnection connection;

        public bool SecureSocketLayer { get; set; }

        /// <summary>Milliseconds; 0 keeps the library's default.</summary>
        public int ConnectionTimeout { get; set; }

        public bool Bound { get; private set; }

        public void Connect(string host, int port)
        {
            connection = new System.DirectoryServices.Protocols.LdapConnection(new LdapDirectoryIdentifier(host, port))
            {
                AuthType = AuthType.Basic
            };
            connection.SessionOptions.ProtocolVersion = 3;
            connection.SessionOptions.SecureSocketLayer = SecureSocketLayer;
            if (ConnectionTimeout > 0)
            {
                connection.Timeout = TimeSpan.FromMilliseconds(ConnectionTimeout);
            }
        }

        /// <summary>Simple bind; throws LdapException when the directory refuses it.</summary>
        public void Bind(string dn, string passwd)
        {
            Bound = false;
            connection.Bind(new NetworkCredential(dn, passwd));
            Bound = true;
        }

        public void Dispose()
        {
            connection?.Dispose();
        }
    }
}
