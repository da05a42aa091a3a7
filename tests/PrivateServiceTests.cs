/*
 * Drives the private service's JSON actions with Basic credentials from the private_service
 * settings section. Result checks the standard envelope (HTTP 200, query_code 0,
 * query_message_error "ok") and hands back query_result. Ids are fresh GUIDs per test, so rows
 * left by earlier runs do not clash. Direct Npgsql access is used only to confirm a stored reply.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Npgsql;
using Xunit;

namespace Tests;

[Collection("Program")]
public class PrivateServiceTests(ProgramFactory factory)
{
    private readonly HttpClient client = factory.Basic("private_service");

    private static string NewId() => Guid.NewGuid().ToString("N");

    /// <summary>
    /// The body is parsed before the status is asserted, so a non-JSON reply fails at the parse.
    /// </summary>
    private async Task<JToken> Result(Task<HttpResponseMessage> call)
    {
        var response = await call;
        var body = JObject.Parse(await response.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(0, (int)body["query_code"]);
        Assert.Equal("ok", (string)body["query_message_error"]);
        return body["query_result"];
    }

    private Task<JToken> Post(string action, object body) => Result(client.PostAsync("/PrivateService/" + action, ProgramFactory.Json(body)));

    [Fact]
    public async Task OaToken_StoredThenListedAndReadByAccount()
    {
        string oa = "oa-" + NewId();
        // The first save of a new oa_id reports "inserted" and the second reports "updated". The
        // upsert is keyed on oa_id, and the later tokens replace the earlier ones.
        Assert.Equal("inserted", (string)await Post("InsertUpdateOaToken", new { oa_id = oa, app_id = "app-1", access_token = "access-1", refresh_token = "refresh-1", secret_key = "secret-1" }));
        Assert.Equal("updated", (string)await Post("InsertUpdateOaToken", new { oa_id = oa, app_id = "app-1", access_token = "access-2", refresh_token = "refresh-2", secret_key = "secret-1" }));

        var list = await Result(client.GetAsync("/PrivateService/GetListInformationOa"));
        // The list may hold other accounts, so the row is picked out by this test's oa_id.
        Assert.Equal("access-2", (string)list.Single(o => (string)o["oa_id"] == oa)["access_token"]);

        // The OA id is sent in a field named User_Id.
        var byAccount = await Post("GetInformationOaWithUserId", new { User_Id = oa });
        Assert.Equal(("app-1", "refresh-2", "secret-1"), ((string)byAccount["app_id"], (string)byAccount["refresh_token"], (string)byAccount["secret_key"]));

        var notification = await Result(client.GetAsync("/PrivateService/GetInformationZaloOaNotification"));
        // These values are not written by this test, so they must already be in the database
        // before it runs.
        Assert.Equal(("test-oa-notification", "access-n"), ((string)notification["oa_id"], (string)notification["access_token"]));
    }

    [Fact]
    public async Task Webhook_StoredThenReadByIdAndByUserAndAccount()
    {
        string user = "user-" + NewId(), oa = "oa-" + NewId(), first = NewId(), second = NewId();
        Assert.Equal("OK", (string)await Post("InsertWebhookZalo", new
        {
            event_name = "user_send_text", app_id = "app-1", sender = new { id = user }, recipient = new { id = oa },
            message = new { msg_id = first, text = "xin chào", attachments = new[] { new { type = "image", payload = new { url = "http://x/a.png" } } } }
        }));
        Assert.Equal("OK", (string)await Post("InsertWebhookZalo", new
        {
            event_name = "oa_send_text", app_id = "app-1", sender = new { id = oa }, recipient = new { id = user }, message = new { msg_id = second, text = "chào bạn" }
        }));

        // The stored record comes back as a JSON string inside query_result and needs a second
        // parse. For user_send_text, final_user_id is the sender and final_oa_id is the recipient.
        var stored = JObject.Parse((string)await Post("GetMessageWithIdMessageFromDB", new { id_message = first }));
        Assert.Equal((user, oa, "xin chào", "image"), ((string)stored["final_user_id"], (string)stored["final_oa_id"], (string)stored["message_text"], (string)stored["message_attachments"][0]["type"]));
        // An unknown message id gives an empty string rather than an error.
        Assert.Equal("", (string)await Post("GetMessageWithIdMessageFromDB", new { id_message = NewId() }));

        // An event with no sender, recipient or message, as a follow event comes, is stored all the same.
        Assert.Equal("OK", (string)await Post("InsertWebhookZalo", new { event_name = "follow", app_id = "app-1" }));

        // The second message went from the OA to the user, yet it is the one returned for the user
        // and OA pair. The lookup therefore matches both directions and yields the most recently
        // stored message.
        Assert.Equal(second, (string)await Post("GetIdMessageWithUserId", new { id_user = user, id_oa = oa }));
        // A different OA id for the same user finds nothing and gives "".
        Assert.Equal("", (string)await Post("GetIdMessageWithUserId", new { id_user = user, id_oa = "other" }));
    }

    [Fact]
    public async Task TicketLastMessage_SetThenRead()
    {
        string ticket = NewId();
        // A ticket with no stored message id reads as 0, as a number.
        Assert.Equal(0, (long)await Post("GetMaxMessageIdOfTicket", new { id_ticket = ticket }));
        // The reply joins the ticket and message ids with a comma. The id is sent as the string
        // "123" but read back as a number.
        Assert.Equal(ticket + ",123", (string)await Post("InsertOrUpdateMaxIdMessageOfTicket", new { id_ticket = ticket, id_message = "123" }));
        await Post("InsertOrUpdateMaxIdMessageOfTicket", new { id_ticket = ticket, id_message = "456" });
        // The second write replaces 123 with 456 for the same ticket.
        Assert.Equal(456, (long)await Post("GetMaxMessageIdOfTicket", new { id_ticket = ticket }));
    }

    [Fact]
    public async Task Reply_RecordedThenChecked()
    {
        string message = NewId();
        Assert.False((bool)await Post("CheckIdMessageZaloReplyFromJogetExisted", new { id_message = message }));
        Assert.Equal("inserted", (string)await Post("InsertZaloResultReply", new { id_message = message, result_reply = "sent" }));
        Assert.True((bool)await Post("CheckIdMessageZaloReplyFromJogetExisted", new { id_message = message }));

        // Reads the table directly with a bound parameter to confirm that the reply text itself
        // was stored, not only that the id exists.
        using var connection = new NpgsqlConnection(factory.Configuration["connect_database_omni_channel"]);
        connection.Open();
        using var command = new NpgsqlCommand("SELECT result_reply FROM public.zalo_result_reply WHERE id_message = @id", connection);
        command.Parameters.AddWithValue("id", message);
        Assert.Equal("sent", command.ExecuteScalar());
    }

    [Fact]
    public async Task WrongCredentials401_BlankField400()
    {
        // A client with no Authorization header gets 401 before the body is read.
        var response = await factory.CreateClient().PostAsync("/PrivateService/GetMaxMessageIdOfTicket", ProgramFactory.Json(new { id_ticket = "1" }));
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);

        response = await client.PostAsync("/PrivateService/InsertOrUpdateMaxIdMessageOfTicket", ProgramFactory.Json(new { id_ticket = "1", id_message = "" }));
        // A blank required field gives 400, with query_code 1 in the same envelope shape.
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal(1, (int)JObject.Parse(await response.Content.ReadAsStringAsync())["query_code"]);
    }
}
