/*
 * Tests the dialer SOAP endpoint end to end by posting hand-built envelopes and reading back each
 * operation's result element. A token from getToken feeds every later call. Listen binds a fresh
 * queue to the exchange named after the agent's extension before a call is made. Each published
 * command is then pulled from that queue with ProgramFactory.Next and checked field by field.
 */
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using Xunit;

namespace Tests;

/// <summary>The dialer SOAP service, with envelopes as a dialer client sends them.</summary>
[Collection("Program")]
public class DialerTests(ProgramFactory factory)
{
    /// <summary>
    /// The operation element in the request body and the result element looked for in the reply
    /// both use this namespace, and the SOAPAction header is built from it.
    /// </summary>
    private const string Ns = "http://www.exodus.gr/eIspraxis/WS/Dialer1.0";
    private const string Extension = "1001";

    /// <summary>
    /// Wraps the body in a SOAP envelope under an element named after the operation, posts it, and
    /// returns the element named operation plus "Result". Single throws if that element is missing
    /// or repeated, so a fault reply fails the test.
    /// </summary>
    private async Task<XElement> Soap(string operation, string body)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "/SOAP/DialerService.asmx")
        {
            Content = new StringContent($"<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><{operation} xmlns=\"{Ns}\">{body}</{operation}></s:Body></s:Envelope>", Encoding.UTF8, "text/xml")
        };
        // The header value is quoted and takes the form namespace/IDialerService/operation.
        request.Headers.Add("SOAPAction", $"\"{Ns}/IDialerService/{operation}\"");
        var response = await factory.CreateClient().SendAsync(request);
        return XDocument.Parse(await response.Content.ReadAsStringAsync()).Descendants(XName.Get(operation + "Result", Ns)).Single();
    }

    /// <summary>
    /// Returns the status and token children of the getToken result. They are matched by local name
    /// only, so whichever namespace the reply puts them in does not matter.
    /// </summary>
    private async Task<(string status, string token)> GetToken(string username, string password)
    {
        var reply = await Soap("getToken", $"<username>{username}</username><password>{password}</password>");
        return (reply.Elements().Single(e => e.Name.LocalName == "status").Value, reply.Elements().Single(e => e.Name.LocalName == "token").Value);
    }

    /// <summary>
    /// One call target wrapped in the CallTarget element. phoneTypeID 2 is expected back unchanged
    /// as destination_phone_type in the published dial command.
    /// </summary>
    private static string Target(string number) => $"<CallTarget><number>{number}</number><phoneTypeID>2</phoneTypeID></CallTarget>";

    /// <summary>A queue bound to the fanout exchange named after the agent's extension.</summary>
    private (IModel channel, string queue) Listen()
    {
        // A new channel each time on the factory's shared connection; each caller disposes its
        // own.
        var channel = factory.Rabbit();
        channel.ExchangeDeclare(Extension, ExchangeType.Fanout);
        // A server-named queue, so parallel runs of this test do not share messages.
        string queue = channel.QueueDeclare().QueueName;
        // The binding must exist before the SOAP call is made, because a fanout exchange drops
        // messages that no queue is bound to.
        channel.QueueBind(queue, Extension, "");
        return (channel, queue);
    }

    [Fact]
    public async Task GetToken_ForDirectoryOrTableAgents()
    {
        var (status, token) = await GetToken("agent1", "agent1-pass");
        Assert.Equal("Ok", status);
        Assert.NotEmpty(token);
        Assert.Equal("Ok", (await GetToken("agent2", "agent2-pass")).status);
        // A known user with the wrong password gives InvalidCredentials. A blank password is
        // rejected earlier as InvalidData.
        Assert.Equal("InvalidCredentials", (await GetToken("agent1", "wrong")).status);
        Assert.Equal("InvalidData", (await GetToken("agent1", " ")).status);
    }

    [Fact]
    public async Task Dial_DialExAndDialExp_SendTheNormalisedNumberToTheExtension()
    {
        string token = (await GetToken("agent1", "agent1-pass")).token;
        var (channel, queue) = Listen();
        using var _ = channel;

        // The expected dial number traces as 84912345678 → 0912345678 → prefixed with 7 →
        // 70912345678. Two '+' separators follow; here the customer and account codes that would
        // sit between them are empty.
        Assert.Equal("Ok", (await Soap("dial", $"<token>{token}</token><agentLogin>agent1</agentLogin><targets>{Target("84912345678")}</targets>")).Value);
        var dial = JObject.Parse(await ProgramFactory.Next(channel, queue));
        Assert.Equal("dial", (string)dial["command"]);
        Assert.Equal(("agent1", Extension, "70912345678++", 2), ((string)dial["data"]["agent_login"], (string)dial["data"]["extension"], (string)dial["data"]["destination_phone_number"], (int)dial["data"]["destination_phone_type"]));

        // The agent login carries a domain part here and the command still reaches extension 1001.
        // For DialEx the customer and account codes fill the '+' slots: 912345678 gains a leading
        // 0, then the 7, giving 70912345678+CUS1+ACC1.
        Assert.Equal("Ok", (await Soap("DialEx", $"<dialRequest><AccountCode>ACC1</AccountCode><AgentLogin>agent1@program.local</AgentLogin><CustomerCode>CUS1</CustomerCode><Targets>{Target("912345678")}</Targets><Token>{token}</Token></dialRequest>")).Value);
        Assert.Equal("70912345678+CUS1+ACC1", (string)JObject.Parse(await ProgramFactory.Next(channel, queue))["data"]["destination_phone_number"]);

        // A number that already starts with 0 only gains the 7 prefix: 0281234567 →
        // 70281234567+CUS2+ACC2.
        Assert.Equal("Ok", (await Soap("DialExp", $"<Token>{token}</Token><AgentLogin>agent1</AgentLogin><Targets>{Target("0281234567")}</Targets><AccountCode>ACC2</AccountCode><CustomerCode>CUS2</CustomerCode>")).Value);
        Assert.Equal("70281234567+CUS2+ACC2", (string)JObject.Parse(await ProgramFactory.Next(channel, queue))["data"]["destination_phone_number"]);
    }

    [Fact]
    public async Task Dial_RefusesAgentsWithoutExtensionBrokenTokensAndMissingNumbers()
    {
        string token2 = (await GetToken("agent2", "agent2-pass")).token;
        // agent2 can get a token but has no extension, so dialing is refused as InvalidAgent.
        Assert.Equal("InvalidAgent", (await Soap("dial", $"<token>{token2}</token><agentLogin>agent2</agentLogin><targets>{Target("0912345678")}</targets>")).Value);
        // Prefixing a valid token makes it unreadable, which gives InvalidCredentials.
        Assert.Equal("InvalidCredentials", (await Soap("dial", $"<token>broken{token2}</token><agentLogin>agent1</agentLogin><targets>{Target("0912345678")}</targets>")).Value);
        // An empty Targets list gives InvalidData.
        Assert.Equal("InvalidData", (await Soap("DialExp", $"<Token>{token2}</Token><AgentLogin>agent1</AgentLogin><Targets></Targets>")).Value);
    }

    [Fact]
    public async Task CancelAndHangUpAndMarkDone_ReachTheExtension()
    {
        string token = (await GetToken("agent1", "agent1-pass")).token;
        var (channel, queue) = Listen();
        using var _ = channel;

        Assert.Equal("Ok", (await Soap("cancelAndHangUp", $"<token>{token}</token><agentLogin>agent1</agentLogin>")).Value);
        var cancel = JObject.Parse(await ProgramFactory.Next(channel, queue));
        // The AgentLogin field of the published cancel message holds the extension (1001), not the
        // login name. The token is passed through unchanged.
        Assert.Equal(("cancel_and_hangup", Extension, token), ((string)cancel["type"], (string)cancel["data"]["AgentLogin"], (string)cancel["data"]["Token"]));

        // phoneNumebr is spelled this way both in the request element and in the published JSON.
        Assert.Equal("Ok", (await Soap("markDone", $"<token>{token}</token><agentLogin>agent1</agentLogin><journalId>J1</journalId><phoneNumebr>0912345678</phoneNumebr><callResultCode>R1</callResultCode><accounts>A1</accounts>")).Value);
        var done = JObject.Parse(await ProgramFactory.Next(channel, queue));
        Assert.Equal(("mark_done", Extension, "J1", "0912345678", "R1", "A1"), ((string)done["type"], (string)done["data"]["AgentLogin"], (string)done["data"]["JournalId"], (string)done["data"]["PhoneNumebr"], (string)done["data"]["CallResultCode"], (string)done["data"]["Accounts"]));

        // An empty agentLogin, with the other markDone fields left out, gives InvalidData.
        Assert.Equal("InvalidData", (await Soap("markDone", $"<token>{token}</token><agentLogin></agentLogin>")).Value);
    }
}
