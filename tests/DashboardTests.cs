/*
 * Tests of the dashboard endpoints. They build login tokens the way the dashboard's front end
 * does, check that user_login accepts only the configured user with a recent timestamp, and then
 * post agent and queue snapshots under a valid login. Later GETs filter those snapshots and
 * recompute the counts and percentages. A posted snapshot stays in place for the following
 * requests, so each test posts before it reads. A post or read without a valid login_data is
 * expected to get 401.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests;

[Collection("Program")]
public class DashboardTests(ProgramFactory factory)
{
    /// <summary>
    /// Aes.Create defaults to CBC with PKCS7 padding, and the key and IV are the UTF-8 bytes of the
    /// given strings, so a 16-character ASCII key gives AES-128.
    /// </summary>
    private static string Encrypt(string text, string key, string iv)
    {
        using var aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(key);
        aes.IV = Encoding.UTF8.GetBytes(iv);
        return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV));
    }

    /// <summary>A login as the dashboard's front end makes it: AES (CryptoJS) fields in Base64 JSON, one junk character at index 3.</summary>
    private static string Login(string user, string password, DateTime at)
    {
        // Each string must give 16 UTF-8 bytes, a valid AES key length and the block size the IV
        // needs.
        const string key = "k4Dq8Zt1Wm6Yp3Xr", iv = "v9Lc2Hn5Bf7Js0Ga";
        // The key and IV travel inside the same JSON as k and i, so the server decrypts with what
        // the message carries. d is the time in round-trip "o" format.
        string json = JsonConvert.SerializeObject(new { user_name = user, password = Encrypt(password, key, iv), d = Encrypt(at.ToString("o"), key, iv), k = key, i = iv });
        // With the extra character in place, the string no longer decodes to the JSON, so the
        // endpoint has to drop index 3 first.
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).Insert(3, "x");
    }

    /// <summary>
    /// The current UTC time keeps this login inside the accepted window.
    /// </summary>
    private string GoodLogin() => Login(factory.Configuration["dashboard_user:name"], factory.Configuration["dashboard_user:password"], DateTime.UtcNow);

    private async Task<bool> UserLogin(string data)
    {
        var response = await factory.CreateClient().PostAsync("/api/user_login", ProgramFactory.Json(new { data }));
        // bool.Parse throws on anything but true or false (in any case), so a body of another
        // shape fails the test instead of reading as false.
        return bool.Parse(await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task UserLogin_AcceptsOnlyTheDashboardUserWithinTenMinutes()
    {
        Assert.True(await UserLogin(GoodLogin()));
        Assert.False(await UserLogin(Login(factory.Configuration["dashboard_user:name"], "wrong", DateTime.UtcNow)));
        // A timestamp 30 minutes old falls outside the ten-minute window even with the right
        // password.
        Assert.False(await UserLogin(Login(factory.Configuration["dashboard_user:name"], factory.Configuration["dashboard_user:password"], DateTime.UtcNow.AddMinutes(-30))));
        // An empty token must give false rather than an error response.
        Assert.False(await UserLogin(""));
    }

    [Fact]
    public async Task AgentData_PostThenGet_FiltersByGroupAndIndividualWithTotals()
    {
        var client = factory.CreateClient();
        string login = Uri.EscapeDataString(GoodLogin());
        // Four agents are posted. a1, a2 and a4 are in Sales, but a4 is in HCM, so the Sales and
        // HN view below holds two.
        await client.PostAsync("/api/agent_data?login_data=" + login, ProgramFactory.Json(new[]
        {
            new { c_userName = "a1", individual = "HN", c_tennhom = "Sales", tranthai_ext = "Busy" },
            new { c_userName = "a2", individual = "HN", c_tennhom = "Sales", tranthai_ext = "Available" },
            new { c_userName = "a3", individual = "HN", c_tennhom = "Support", tranthai_ext = "Not Available" },
            new { c_userName = "a4", individual = "HCM", c_tennhom = "Sales", tranthai_ext = "Wrapup_Time" },
        }));
        // Without the login, a post is refused and changes nothing.
        var refused = await client.PostAsync("/api/agent_data", ProgramFactory.Json(new[] { new { c_userName = "x1", individual = "HN", c_tennhom = "Sales", tranthai_ext = "Busy" } }));
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);

        var sales = JObject.Parse(await client.GetStringAsync($"/api/agent_data?login_data={login}&nhomuser=Sales&in_individual=HN&in_role=r"));
        // The list keeps the posted order.
        Assert.Equal(new[] { "a1", "a2" }, sales["ds_agent"].Select(a => (string)a["c_userName"]));
        Assert.Equal(2, (int)sales["total"]["tongslg_agent"]);
        Assert.Equal(1, (int)sales["total"]["tongslg_ACD"]);
        // One of the two agents (a2) is Available: 1 / 2 × 100 = 50.
        Assert.Equal(50, (double)sales["total"]["tongslg_AVail_tyle"]);

        var hn = JObject.Parse(await client.GetStringAsync($"/api/agent_data?login_data={login}&in_individual=HN&in_role=r"));
        // HN without a group gives a1, a2 and a3, with a4 left out; one of the three is counted as
        // AUX.
        Assert.Equal(3, (int)hn["total"]["tongslg_agent"]);
        Assert.Equal(1, (int)hn["total"]["tongslg_AUX"]);

        var none = JObject.Parse(await client.GetStringAsync($"/api/agent_data?login_data={login}&in_individual=DN&in_role=r"));
        // An unit with no agents gives an empty ds_agent list, not an error.
        Assert.Empty(none["ds_agent"]);

        // A login_data that does not decode is refused on GET as well as on POST.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/agent_data?login_data=bad&in_individual=HN")).StatusCode);
    }

    [Fact]
    public async Task QueueData_PostThenGet_ComputesSharesAndFiltersByDepartment()
    {
        var client = factory.CreateClient();
        string login = Uri.EscapeDataString(GoodLogin());
        // The posted totals describe all four extensions: 4 users, 1 available, 1 outbound and 2
        // logged out.
        await client.PostAsync("/api/queue_data?login_data=" + login, ProgramFactory.Json(new
        {
            agent_data_list = new[]
            {
                new { c_so_ext = "101", c_phong = "P1", c_statusname = "Sẵn sàng" },
                new { c_so_ext = "102", c_phong = "P1", c_statusname = "Outbound" },
                new { c_so_ext = "103", c_phong = "P2", c_statusname = "Logout" },
                new { c_so_ext = "104", c_phong = "P2", c_statusname = "Logout" },
            },
            mysql_dashboard_user_kq = new { slg_user = 4, slg_user_available = 1, slg_user_Outbound = 1, slg_user_Logout = 2 }
        }));
        // This post has no login_data and must be refused.
        var refused = await client.PostAsync("/api/queue_data", ProgramFactory.Json(new { agent_data_list = new[] { new { c_so_ext = "109", c_phong = "P1" } } }));
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);

        var all = JObject.Parse(await client.GetStringAsync($"/api/queue_data?login_data={login}"));
        Assert.Equal(4, all["agent_data_list"].Count());
        // 1 available of 4 users gives 25, and 2 logged out of 4 gives 50 on the next line.
        Assert.Equal(25, (double)all["mysql_dashboard_user_kq"]["slg_user_available_tyle"]);
        Assert.Equal(50, (double)all["mysql_dashboard_user_kq"]["slg_user_Logout_tyle"]);

        var p1 = JObject.Parse(await client.GetStringAsync($"/api/queue_data?login_data={login}&phongban=P1"));
        Assert.Equal(new[] { "101", "102" }, p1["agent_data_list"].Select(a => (string)a["c_so_ext"]));
        // slg_user is 2 here, not the posted 4, so the department view recounts from the filtered
        // list: 101 and 102, of which 1 is outbound, giving 1 / 2 × 100 = 50.
        Assert.Equal(2, (double)p1["mysql_dashboard_user_kq"]["slg_user"]);
        Assert.Equal(50, (double)p1["mysql_dashboard_user_kq"]["slg_user_Outbound_tyle"]);

        // One department's view must leave the others' data in place.
        var p2 = JObject.Parse(await client.GetStringAsync($"/api/queue_data?login_data={login}&phongban=P2"));
        // Both P2 extensions are logged out: 2 / 2 × 100 = 100.
        Assert.Equal(100, (double)p2["mysql_dashboard_user_kq"]["slg_user_Logout_tyle"]);

        // A login_data that does not decode gets 401 on this endpoint too.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/queue_data?login_data=bad")).StatusCode);
    }
}
