/*
 * SOAP dialer operations that check an agent's request, verify its token, look up the agent's
 * extension in MySQL and publish a JSON command to RabbitMQ together with that extension. getToken
 * issues the encrypted token the other operations expect. dial forwards to DialEx, and DialExp
 * repeats the DialEx steps with separate parameters: it picks a trunk prefix through RanDomDauSo
 * or the "Trunk" configuration value and normalises the phone number. Each operation checks input,
 * then token validity, then expiry, then the agent lookup, and returns the Status of the first
 * failing check. Any exception is logged and reported as Status.Failure.
 */
using BrivoLix.Model.Authentication;
using BrivoLix.Models;
using BrivoLix.Models.ClickAndDial;
using BrivoLix.Models.Data;
using BrivoLix.Services;
using BrivoLix.Soap;
using BrivoLix.Types;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrivoLix.Soap
{
    /// <summary>
    /// The Token, RabbitMQ and MySQL helpers are built once in the constructor from the same
    /// configuration, and no other state is kept between calls.
    /// </summary>
    public class DialerService : IDialerService
    {
        private readonly Microsoft.Extensions.Configuration.IConfiguration configuration;
        private Services.Token token_sevice;
        private Services.RabbitMQ_Utils rabbitMQ_Utils;
        private Services.MySQLConfiguration mySQLConfiguration;
        public DialerService(Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            this.configuration = configuration;
            token_sevice = new Services.Token(configuration);
            rabbitMQ_Utils = new Services.RabbitMQ_Utils(configuration);
            mySQLConfiguration = new Services.MySQLConfiguration(this.configuration);
        }

        /// <summary>
        /// Queues a cancel-and-hang-up command for the agent. The AgentLogin field in the message
        /// carries the looked-up extension, not the login passed in.
        /// </summary>
        public Status cancelAndHangUp(string token, string agentLogin)
        {
            try
            {
                Log.Information($"Begin cancelAndHangUp. agentLogin: {agentLogin}");
                // Input is checked before the token, so an empty login gets InvalidData even when
                // the token is also bad.
                if (string.IsNullOrWhiteSpace(agentLogin))
                {
                    Log.Information("string.IsNullOrWhiteSpace(agentLogin) = true. return Status.InvalidData");
                    return Status.InvalidData;
                }
                if (!token_sevice.VerifyToken(token))
                {
                    Log.Information("!token_sevice.VerifyToken(token) = true. return Status.InvalidCredentials");
                    return Status.InvalidCredentials;
                }
                if (!token_sevice.VerifyTokenExpired(token))
                {
                    Log.Information("!token_sevice.VerifyTokenExpired(token) = true. return Status.TokenExpired");
                    return Status.TokenExpired;
                }
                // The login is trimmed before the lookup. A missing row or a blank extension means
                // no extension is known for that login.
                ExtensionAndTrunk extensionAndTrunk = mySQLConfiguration.GetExtensionAndTrunk(agentLogin.Trim());
                if (extensionAndTrunk == null || string.IsNullOrWhiteSpace(extensionAndTrunk.ext))
                {
                    Log.Information("string.IsNullOrWhiteSpace(extension) = true. return Status.InvalidAgent");
                    return Status.InvalidAgent;
                }
                rabbitMQ_Utils.SendMessageToExchange(new CancelAndHangupQueueData
                {
                    data = new CancelAndHangUpRequest
                    {
                        AgentLogin = extensionAndTrunk.ext,
                        Token = token
                    }
                }.ToJsonString(), extensionAndTrunk.ext);
                Log.Information($"Sent to queue");
                Log.Information($"return Status.Ok");
                return Status.Ok;
            }
            catch (Exception r)
            {
                Log.Error(r.ToString());
            }
            Log.Information($"return Status.Failure");
            return Status.Failure;
        }

        /// <summary>
        /// Passes no account or customer code, so string.Format in DialEx fills those slots with
        /// empty text and the destination ends in "++" after the number.
        /// </summary>
        public Status dial(string token, string agentLogin, CallTarget[] targets)
        {
            return DialEx(new DialRequest { Token = token, AgentLogin = agentLogin, Targets = targets });
        }
        /// <summary>
        /// Runs the same steps as DialEx. Only the first target is dialled, and any further targets
        /// are ignored.
        /// </summary>
        public Status DialExp(string Token, string AgentLogin, CallTarget[] Targets, string AccountCode, string CustomerCode)
        {
            try
            {
                // Targets is serialised before the null check below. ToJsonString on null yields
                // the text "null" rather than throwing.
                Log.Information($"Begin DialExp. dialRequest: {AgentLogin}, {Targets.ToJsonString()}, {AccountCode}, {CustomerCode}");
                if (string.IsNullOrEmpty(AgentLogin) || Targets == null ||
                    Targets.Count() == 0 || string.IsNullOrWhiteSpace(Targets[0].number))
                {
                    Log.Information($"return Status.InvalidData");
                    return Status.InvalidData;
                }

                if (!token_sevice.VerifyToken(Token))
                {
                    Log.Information($"return Status.InvalidCredentials");
                    return Status.InvalidCredentials;
                }
                if (!token_sevice.VerifyTokenExpired(Token))
                {
                    Log.Information("!token_sevice.VerifyTokenExpired(token) = true. return Status.TokenExpired");
                    return Status.TokenExpired;
                }
                ExtensionAndTrunk extensionAndTrunk = mySQLConfiguration.GetExtensionAndTrunk(AgentLogin.Trim());
                if (extensionAndTrunk == null || string.IsNullOrWhiteSpace(extensionAndTrunk.ext))
                {
                    Log.Information($"return Status.InvalidAgent");
                    return Status.InvalidAgent;
                }
                // dauso holds a JSON array of trunks. When it is null, cannot be parsed or is
                // empty, RanDomDauSo returns null and the "Trunk" configuration value becomes the
                // prefix.
                Trunk trunk = RanDomDauSo(extensionAndTrunk.dauso);
                if (trunk == null)
                {
                    trunk = new Trunk
                    {
                        c_trunk = configuration["Trunk"]
                    };
                }
                // Normalises the number to a leading 0. "84912345678" (over 10 characters and
                // starting with 84) becomes "0912345678", "912345678" becomes "0912345678", and
                // "0912345678" stays unchanged. A 10-character number starting with 84 only gets a
                // 0 prepended, giving "08412345678".
                string phone = Targets[0].number;
                if (phone.Length > 10 && phone.Substring(0, 2) == "84")
                {
                    phone = ("0" + phone.Substring(2));
                }
                else if (phone.Substring(0, 1) != "0")
                {
                    phone = ("0" + phone);
                }
                // The destination is the trunk prefix and the phone, followed by the customer and
                // account codes joined with "+". For example, prefix "9", phone "0912345678" and
                // codes "C1" and "A1" give "90912345678+C1+A1".
                DialLog dialLog = new DialLog
                {
                    agent_login = AgentLogin.Trim(),
                    extension = extensionAndTrunk.ext,
                    destination_phone_number = string.Format("{0}{1}+{2}+{3}", trunk.c_trunk, phone, CustomerCode, AccountCode),
                    destination_phone_type = Targets[0].phoneTypeID
                };
                // The payload is an anonymous object with command "dial". cancelAndHangUp and
                // markDone use typed queue-data classes instead.
                rabbitMQ_Utils.SendMessageToExchange(new { command = "dial", data = dialLog }.ToJsonString(), extensionAndTrunk.ext);
                Log.Information($"return Status.Ok");
                return Status.Ok;
            }
            catch (Exception e) { Log.Error(e.ToString()); }
            Log.Information($"return Status.Failure");
            return Status.Failure;
        }

        /// <summary>
        /// Only Targets[0] is used; the other targets in the request are never read.
        /// </summary>
        public Status DialEx(DialRequest dialRequest)
        {
            try
            {
                // The ?. operators let a null request be logged as empty values before the check
                // below rejects it.
                Log.Information($"Begin DialEx. dialRequest: {dialRequest?.AgentLogin}, {dialRequest?.Targets.ToJsonString()}, {dialRequest?.AccountCode}, {dialRequest?.CustomerCode}");
                if (dialRequest == null || string.IsNullOrEmpty(dialRequest.AgentLogin) || dialRequest.Targets == null ||
                    dialRequest.Targets.Count() == 0 || string.IsNullOrWhiteSpace(dialRequest.Targets[0].number))
                {
                    Log.Information($"return Status.InvalidData");
                    return Status.InvalidData;
                }

                if (!token_sevice.VerifyToken(dialRequest.Token))
                {
                    Log.Information($"return Status.InvalidCredentials");
                    return Status.InvalidCredentials;
                }
                if (!token_sevice.VerifyTokenExpired(dialRequest.Token))
                {
                    Log.Information("!token_sevice.VerifyTokenExpired(token) = true. return Status.TokenExpired");
                    return Status.TokenExpired;
                }
                ExtensionAndTrunk extensionAndTrunk = mySQLConfiguration.GetExtensionAndTrunk(dialRequest.AgentLogin.Trim());
                if (extensionAndTrunk == null || string.IsNullOrWhiteSpace(extensionAndTrunk.ext))
                {
                    Log.Information($"return Status.InvalidAgent");
                    return Status.InvalidAgent;
                }
                Trunk trunk = RanDomDauSo(extensionAndTrunk.dauso);
                if (trunk == null)
                {
                    trunk = new Trunk
                    {
                        c_trunk = configuration["Trunk"]
                    };
                }
                // number was checked to be non-blank above, so the Substring calls below always
                // have at least one character.
                string phone = dialRequest.Targets[0].number;
                if (phone.Length > 10 && phone.Substring(0, 2) == "84")
                {
                    phone = ("0" + phone.Substring(2));
                }
                else if (phone.Substring(0, 1) != "0")
                {
                    phone = ("0" + phone);
                }
                DialLog dialLog = new DialLog
                {
                    agent_login = dialRequest.AgentLogin.Trim(),
                    extension = extensionAndTrunk.ext,
                    destination_phone_number = string.Format("{0}{1}+{2}+{3}", trunk.c_trunk, phone, dialRequest.CustomerCode, dialRequest.AccountCode),
                    destination_phone_type = dialRequest.Targets[0].phoneTypeID
                };
                rabbitMQ_Utils.SendMessageToExchange(new { command = "dial", data = dialLog }.ToJsonString(), extensionAndTrunk.ext);
                Log.Information($"return Status.Ok");
                return Status.Ok;
            }
            catch (Exception e) { Log.Error(e.ToString()); }
            Log.Information($"return Status.Failure");
            return Status.Failure;
        }

        /// <summary>
        /// Sorts the parsed trunks by c_trunk and picks one at random. Returns null when the JSON
        /// is null, cannot be parsed, or holds an empty list.
        /// </summary>
        public Trunk RanDomDauSo(string jsondata)
        {
            Trunk trunk = new Trunk();
            try
            {
                Random random = new Random();
                List<Trunk> trunks = JsonConvert.DeserializeObject<List<Trunk>>(jsondata);
                if (trunks != null)
                {
                    int count = trunks.Count();
                    // random.Next(count) returns an index from 0 to count-1. With trunks sorted as
                    // A, B, C and randomN 2, the Skip/Take branch returns C. For an empty list
                    // Next returns 0 and FirstOrDefault gives null.
                    int randomN = random.Next(count);
                    if (randomN == 0)
                    {
                        trunk = trunks.OrderBy(x => x.c_trunk).FirstOrDefault();
                    }
                    else
                    {
                        trunk = trunks.OrderBy(x => x.c_trunk).Skip(randomN).Take(1).FirstOrDefault();
                    }
                    return trunk;
                }
            }
            catch (Exception e) { Log.Error("Loi RanDomDauSo: " + e.ToString()); }

            return null;
        }

        /// <summary>
        /// Issues the bearer token that MyAuth and the Token service check. The token holds the
        /// username, the password and an expiry one day ahead, serialised to JSON and encrypted, so
        /// it carries the password itself.
        /// </summary>
        public TokenReply getToken(string username, string password)
        {
            try
            {
                Log.Information($"Begin getToken. username: {username}");
                if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
                {
                    Log.Information("Return Status.InvalidData");
                    return new TokenReply
                    {
                        status = Status.InvalidData
                    };
                }
                // Either check is enough: a non-empty result from CheckUserLogin, or LoginLDAP
                // returning true. LDAP is only tried when the MySQL check returns null or empty.
                if (string.IsNullOrEmpty(mySQLConfiguration.CheckUserLogin(username, password))
                    && !token_sevice.LoginLDAP(username, password))
                {
                    Log.Information("Return Status.InvalidCredentials");
                    return new TokenReply
                    {
                        status = Status.InvalidCredentials
                    };
                }
                // Local time matches the DateTime.Now comparison in MyAuth. The reply reports the
                // same instant converted to UTC and formatted with the current culture.
                DateTime expiration = DateTime.Now.AddDays(1.0);
                // A null from EncryptString becomes an exception, so the catch returns
                // Status.Failure instead of a reply with no token.
                string token = token_sevice.EncryptString(new { Username = username, Password = password, expiration = expiration }.ToJsonString()) ?? throw new InvalidOperationException("token cannot be encrypted");
                Log.Information("Passed. Return token");
                return new TokenReply
                {
                    token = token,
                    expiration = expiration.ToUniversalTime().ToString(),
                    status = Status.Ok
                };
            }
            catch (Exception e) { Log.Error(e.ToString()); }
            Log.Information("Return Status.Failure");
            return new TokenReply
            {
                status = Status.Failure
            };
        }

        /// <summary>
        /// Queues a mark-done command that passes the journal, phone, call result and accounts
        /// values unchanged. As in cancelAndHangUp, AgentLogin in the message holds the extension.
        /// </summary>
        public Status markDone(string token, string agentLogin, string journalId, string phoneNumebr, string callResultCode, string accounts)
        {
            try
            {
                Log.Information($"Begin markDone. agentLogin: {agentLogin}. journalId: {journalId}. phoneNumebr: {phoneNumebr}. callResultCode: {callResultCode}. accounts: {accounts}");
                // Only agentLogin is required here, and the check is IsNullOrEmpty. A
                // whitespace-only login passes this check and is trimmed to empty for the lookup
                // below.
                if (string.IsNullOrEmpty(agentLogin))
                {
                    Log.Information("string.IsNullOrEmpty(agentLogin) = true. return Status.InvalidData");
                    return Status.InvalidData;
                }
                if (!token_sevice.VerifyToken(token))
                {
                    Log.Information("!token_sevice.VerifyToken(token) = true. return Status.InvalidCredentials");
                    return Status.InvalidCredentials;
                }
                if (!token_sevice.VerifyTokenExpired(token))
                {
                    Log.Information("!token_sevice.VerifyTokenExpired(token) = true. return Status.TokenExpired");
                    return Status.TokenExpired;
                }
                ExtensionAndTrunk extensionAndTrunk = mySQLConfiguration.GetExtensionAndTrunk(agentLogin.Trim());
                if (extensionAndTrunk == null || string.IsNullOrWhiteSpace(extensionAndTrunk.ext))
                {
                    Log.Information("string.IsNullOrWhiteSpace(extension) = true. return Status.InvalidAgent");
                    return Status.InvalidAgent;
                }

                // The extension is passed both inside the message and as the second argument.
                rabbitMQ_Utils.SendMessageToExchange(new MarkDoneQueueData
                {
                    data = new MarkDoneRequest
                    {
                        Token = token,
                        Accounts = accounts,
                        AgentLogin = extensionAndTrunk.ext,
                        CallResultCode = callResultCode,
                        JournalId = journalId,
                        PhoneNumebr = phoneNumebr
                    }
                }.ToJsonString(), extensionAndTrunk.ext);
                Log.Information("Sent to queue");
                Log.Information("Return Status.Ok");
                return Status.Ok;
            }
            catch (Exception r)
            {
                Log.Error(r.ToString());
            }
            Log.Information("Return Status.Failure");
            return Status.Failure;
        }
    }
}
