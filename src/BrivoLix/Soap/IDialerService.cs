/*
 * Declares the SOAP operations of the dialer, and each method name becomes the operation name on
 * the wire.
 */
using BrivoLix.Model.Authentication;
using BrivoLix.Models.ClickAndDial;
using BrivoLix.Types;
using System.ServiceModel;

namespace BrivoLix.Soap
{
    /// <summary>
    /// The dialer's SOAP contract, served at /SOAP/DialerService.asmx; one operation for each one
    /// DialerService implements, named as written there.
    /// </summary>
    [ServiceContract(Namespace = "http://www.exodus.gr/eIspraxis/WS/Dialer1.0")]
    public interface IDialerService
    {
        [OperationContract]
        TokenReply getToken(string username, string password);

        [OperationContract]
        Status dial(string token, string agentLogin, CallTarget[] targets);

        [OperationContract]
        Status DialEx(DialRequest dialRequest);

        [OperationContract]
        Status DialExp(string Token, string AgentLogin, CallTarget[] Targets, string AccountCode, string CustomerCode);

        [OperationContract]
        Status cancelAndHangUp(string token, string agentLogin);

        /// <summary>
        /// Parameter names, phoneNumebr included, become element names in the SOAP message, so
        /// renaming one here breaks clients that already send the old name.
        /// </summary>
        [OperationContract]
        Status markDone(string token, string agentLogin, string journalId, string phoneNumebr, string callResultCode, string accounts);
    }
}
