/*
 * Exercises the sales and map APIs with Basic credentials from the Authorization_Sales section.
 * The checks reach past the HTTP replies: RabbitMQ queues are read with ProgramFactory.Next, MySQL
 * rows with Scalar, and the SMS gateway's record of sent messages with GetSent. Many cases rely on
 * fixed rows and ids such as test-kh1 and test-sms-stored already being in place.
 */
using System.Net;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests;

/// <summary>Sales (api/sales) and account (api/map) jobs, with the partner stand-in behind them.</summary>
[Collection("Program")]
public class SalesTests(ProgramFactory factory)
{
    private readonly HttpClient client = factory.Basic("Authorization_Sales");

    private static string NewId() => Guid.NewGuid().ToString("N");

    /// <summary>
    /// Posts the body, or an empty JSON object when none is given. An empty reply body comes back
    /// as null rather than failing JToken.Parse.
    /// </summary>
    private async Task<(HttpStatusCode status, JToken body)> Post(string path, object body = null)
    {
        var response = await client.PostAsync(path, ProgramFactory.Json(body ?? new { }));
        string text = await response.Content.ReadAsStringAsync();
        return (response.StatusCode, text == "" ? null : JToken.Parse(text));
    }

    private string Scalar(string sql, string id)
    {
        using var connection = new MySqlConnection(factory.Configuration["ConnectionStrings:JogetContext"]);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        command.Parameters.AddWithValue("@id", id);
        return command.ExecuteScalar()?.ToString();
    }

    private async Task<JArray> GetSent()
    {
        using var partner = new HttpClient();
        // The absolute path replaces any path part of the configured URL, so only its scheme, host
        // and port are used.
        return JArray.Parse(await partner.GetStringAsync(new Uri(new Uri(factory.Configuration["SMS:URL"]), "/sms/sent")));
    }

    [Fact]
    public async Task Queue_AndQueueByName_PutTheMessageOnTheQueue()
    {
        string queue = "test-" + NewId();
        using var channel = factory.Rabbit();
        // The data string is expected on the queue exactly as sent, with no JSON wrapping.
        var (status, _) = await Post("/api/sales/queue", new { name = queue, data = "payload 1" });
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("payload 1", await ProgramFactory.Next(channel, queue));

        (status, _) = await Post("/api/sales/queue/name?name=" + queue, new { ticket = "TK001", step = 2 });
        Assert.Equal(HttpStatusCode.OK, status);
        // The whole request body becomes the message. It is compared as JSON, so key order and
        // formatting do not matter.
        Assert.Equal(new JObject { ["ticket"] = "TK001", ["step"] = 2 }, JObject.Parse(await ProgramFactory.Next(channel, queue)), JToken.EqualityComparer);
        channel.QueueDelete(queue, false, false);

        // A broker that can't be reached fails the send after its retries instead of passing it as sent.
        var down = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["RabbitMQ:Hostname"] = "127.0.0.1", ["RabbitMQ:Port"] = "1" }).Build();
        await Assert.ThrowsAnyAsync<Exception>(() => new ValreTor.Models.Sales.Configure_RabbitMQ(down).SendMessageAsync("payload 3", queue));
    }

    [Fact]
    public async Task Contact_AnswersMatchingCustomersOr503()
    {
        // Each array element is a separate set of criteria. Only the first phone matches, so one
        // customer comes back.
        var (status, body) = await Post("/api/sales/contact", new[] { new { c_phone = "0901000002" }, new { c_phone = "0000" } });
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("test-kh2", (string)body.Single()["id"]);

        (status, _) = await Post("/api/sales/contact", new[] { new { c_cif = "NO-SUCH-CIF" } });
        // When no criterion matches any customer, the answer is 503 rather than an empty list.
        Assert.Equal(HttpStatusCode.ServiceUnavailable, status);
    }

    [Fact]
    public async Task Sms_SentThroughTheGatewayAndRecorded()
    {
        string id = "test-sms-" + NewId(), text = "Mã xác nhận " + id;
        var (status, body) = await Post("/api/sales/sms", new { id, idTicket = "test-tk1", phone = "0901000001", text });
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal((id, true), ((string)body["id"], (bool)body["flag"]));
        Assert.Contains((await GetSent()), m => (string)m["text"] == text && (string)m["phone"] == "0901000001");
        // A c_status of "1" marks the row for this id and ticket as sent.
        Assert.Equal("1", Scalar("select c_status from app_fd_sp_sms where id = @id and c_idTicket = 'test-tk1'", id));
    }

    [Fact]
    public async Task SmsRun_SendsTheStoredSmsToTheGivenGateway()
    {
        // The count taken beforehand lets the test confirm that exactly one more message reached
        // the gateway.
        int before = (await GetSent()).Count;
        var (status, body) = await Post("/api/sales/sms/run", new { id = "test-sms-stored", from = "BRAND", url = factory.Configuration["SMS:URL"], token = factory.Configuration["SMS:Token"] });
        Assert.Equal((HttpStatusCode.OK, true), (status, (bool)body["flag"]));
        var sent = await GetSent();
        Assert.Equal(before + 1, sent.Count);
        // The phone and text come from the stored SMS row; the sender name comes from the request.
        Assert.Equal(("0901000002", "Nhắc lịch hẹn", "BRAND"), ((string)sent.Last()["phone"], (string)sent.Last()["text"], (string)sent.Last()["from"]));

        (_, body) = await Post("/api/sales/sms/run", new { id = "test-sms-stored", from = "BRAND", url = factory.Configuration["SMS:URL"], token = "wrong" });
        // The gateway refuses the wrong token, and the call still answers, only with flag false.
        Assert.False((bool)body["flag"]);
        (status, _) = await Post("/api/sales/sms/run", new { id = "no-such-sms", from = "BRAND", url = factory.Configuration["SMS:URL"], token = "x" });
        // An unknown stored SMS id gives 403.
        Assert.Equal(HttpStatusCode.Forbidden, status);
    }

    [Fact]
    public async Task Social_StoredAnsweredAndNotified()
    {
        string queue = factory.Configuration["RabbitMQ:QueueNotification"], id = "test-" + NewId();
        using var channel = factory.Rabbit();
        // Declaring the queue makes sure it exists, and the purge clears notices left by earlier
        // runs, so Next reads this test's notice.
        channel.QueueDeclare(queue, false, false, false, null);
        channel.QueuePurge(queue);

        var (status, body) = await Post("/api/sales/social", new { id, channel = "zalo", sender = "user-1", content = "Xin chào" });
        Assert.Equal(HttpStatusCode.OK, status);
        var notice = (JObject)body;
        Assert.Equal(("social", id, "zalo", "user-1", "Xin chào"), ((string)notice["type"], (string)notice["id"], (string)notice["channel"], (string)notice["sender"], (string)notice["content"]));
        // The notice published to the queue equals the JSON returned to the caller.
        Assert.Equal(notice, JObject.Parse(await ProgramFactory.Next(channel, queue)), JToken.EqualityComparer);
        Assert.Equal("Xin chào", Scalar("select c_content from app_fd_sp_social where id = @id", id));
    }

    [Fact]
    public async Task CodeEmail_FillsPlainTableAndSelectBoxCodes()
    {
        // Codes in braces name fields. Customer fields come back under KH and ticket fields under
        // Ticket.
        var (status, body) = await Post("/api/sales/code", new { data = new[] { "{hoten}", "{lienhe}", "{gioitinh}", "{tieude}" }, kh = "test-kh1", ticket = "test-tk1" });
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("Nguyễn Văn A", (string)body["KH"]["hoten"]);
        // lienhe resolves to a list of table rows in no fixed order, so the names are sorted
        // before comparing.
        Assert.Equal(new[] { "Người thân 1", "Người thân 2" }, body["KH"]["lienhe"].Select(r => (string)r["ten"]).OrderBy(t => t));
        // The select box code gives the option's label, not its stored value.
        Assert.Equal("Nam", (string)body["KH"]["gioitinh"]);
        Assert.Equal("Mở thẻ", (string)body["Ticket"]["tieude"]);
    }

    [Fact]
    public async Task MapAccounts_FromThePartnerApi()
    {
        var (status, body) = await Post("/api/map/accounts?customerId=C001");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(new[] { "100001", "100002" }, body.Select(a => (string)a["accountNo"]));

        var unknown = (await Post("/api/map/accounts?customerId=C404")).body.Single();
        // An unknown customer gives one placeholder row whose accountName carries the message, not
        // an error status.
        Assert.Equal(("", "Customer C404 not found"), ((string)unknown["accountNo"], (string)unknown["accountName"]));
    }

    [Fact]
    public async Task MapInfoAndSth_FromThePartnerApi_RefusingUrlsOutsideIt()
    {
        var (status, body) = await Post("/api/map/info?urlParam=/api/v1/account-info", new { accountNo = "100002" });
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("Thanh toan", (string)body["productName"]);
        // With '@' in front, URL syntax would read everything before it as user info and move the
        // request to another host. Such a urlParam is refused with 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await Post("/api/map/info?urlParam=@other.example/api/v1/account-info", new { accountNo = "100002" })).status);

        (status, body) = await Post("/api/map/account/sth?g=1", new { accountNo = "100001" });
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(new[] { "FT001", "FT002" }, body.Select(t => (string)t["refNo"]));
        var none = (await Post("/api/map/account/sth?g=1", new { accountNo = "100001", transNo = "9" })).body.Single();
        // When no transaction matches, one row comes back with the message in customerName.
        Assert.Equal("No transactions found", (string)none["customerName"]);
    }

    [Fact]
    public async Task MapObject_RunsStoredQueriesWithTheRequestValues()
    {
        var (status, body) = await Post("/api/map/object?code=test-q-mysql&type=run", new { cif = "CIF002" });
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(("CIF002", "Trần Thị B"), ((string)body.Single()["CUSTOMER_NO"], (string)body.Single()["c_hoten"]));

        (_, body) = await Post("/api/map/object?code=test-q-pg&type=run", new { note = "it's here" });
        // The apostrophe in the note arrives intact in the result.
        Assert.Equal(("omni_channel", "it's here"), ((string)body.Single()["db"], (string)body.Single()["note"]));

        (_, body) = await Post("/api/map/object?code=test-q-webrtc&type=run", new { ext = "2001", agent = "agent3" });
        // This query is an update. Its result object reports idex 1, and the new extension is then
        // read back from the table.
        Assert.Equal(1, (int)body["idex"]);
        Assert.Equal("2001", Scalar("select c_ExtensionNumber from app_fd_ce_taikhoan where id = @id", "test-agent3"));

        (status, body) = await Post("/api/map/object?code=test-q-combined&type=run", new { cif = "CIF001" });
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("Nguyễn Văn A", (string)body.Single()["c_hoten"]);

        (status, body) = await Post("/api/map/object?code=test-q-mysql", new { cif = "CIF002" });
        Assert.Equal(HttpStatusCode.OK, status);
        // Without type=run the query is not executed. Instead the template's parameter names come
        // back with empty values.
        Assert.Equal(new JObject { ["cif"] = "" }, body, JToken.EqualityComparer);
        (status, body) = await Post("/api/map/object?code=&type=run", new { cif = "CIF002" });
        // An empty code gives 403 with this message.
        Assert.Equal((HttpStatusCode.Forbidden, "Fail code 1."), (status, (string)body["message"]));
    }

    [Fact]
    public async Task WrongCredentials_401()
    {
        // Credentials from the private_service section are refused on the sales routes.
        var response = await factory.Basic("private_service").PostAsync("/api/map/accounts?customerId=C001", ProgramFactory.Json(new { }));
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }
}
