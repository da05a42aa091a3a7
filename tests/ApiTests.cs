/*
 * Integration tests that call the running program over HTTP through the shared ProgramFactory. The
 * Program collection gives that factory to every class in it, and xUnit runs the tests of one
 * collection one after another on the same host. The tests cover the login endpoint's directory
 * bind and account answer, publishing to a named queue under Basic credentials, turning an audio
 * file or URL into a stereo 16-bit WAV, and importing a rates CSV. Each test makes its own
 * uniquely named queue or file and removes it at the end.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests;

/// <summary>Login, SendQueue, ConvertWav and the CSV import.</summary>
[Collection("Program")]
public class ApiTests(ProgramFactory factory)
{
    /// <summary>
    /// The body is parsed whatever the status code, so a refused login is checked through its check
    /// and data fields rather than through the status.
    /// </summary>
    private async Task<JObject> Login(string username, string password)
    {
        var response = await factory.CreateClient().PostAsync("/api/Authenticate/login", ProgramFactory.Json(new { Username = username, Password = password }));
        return JObject.Parse(await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Login_BindsToTheDirectoryThenAnswersTheJogetAccount()
    {
        var ok = await Login("agent1", "agent1-pass");
        Assert.Equal("true", (string)ok["check"]);
        // The three fields are compared as one tuple, so a failure shows all of them at once.
        Assert.Equal(("joget_agent1", "joget-pass1", "agent1"), ((string)ok["data"]["username"], (string)ok["data"]["pwd"], (string)ok["data"]["uid"]));

        // An empty password is tried on its own because an LDAP simple bind with a name and no
        // password is an unauthenticated bind, which a directory may accept.
        foreach (var refused in new[] { await Login("agent1", "wrong"), await Login("agent1", "") })
        {
            Assert.Equal("false", (string)refused["check"]);
            // data must be present as a JSON null: if the key were missing, refused["data"] would
            // be null and reading .Type would throw instead of failing the assertion.
            Assert.Equal(JTokenType.Null, refused["data"].Type);
        }
    }

    [Fact]
    public async Task SendQueue_PutsTheMessageOnTheNamedQueue()
    {
        // A fresh queue name keeps messages from other runs out of the one read back below.
        string queue = "test-" + Guid.NewGuid().ToString("N");
        var response = await factory.Basic("Authorization").PostAsync("/API/SendQueue", ProgramFactory.Json(new { messageQueue = "hello queue", QueueName = queue }));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        using var channel = factory.Rabbit();
        Assert.Equal("hello queue", await ProgramFactory.Next(channel, queue));
        // Both false flags let the queue be deleted even while it still has consumers or messages.
        channel.QueueDelete(queue, false, false);

        // A message of only whitespace is rejected with 400 on the same queue.
        response = await factory.Basic("Authorization").PostAsync("/API/SendQueue", ProgramFactory.Json(new { messageQueue = " ", QueueName = queue }));
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // Credentials built from the Authorization_Sales setting are refused with 401.
        response = await factory.Basic("Authorization_Sales").PostAsync("/API/SendQueue", ProgramFactory.Json(new { messageQueue = "x", QueueName = queue }));
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    /// <summary>A one-second mono MP3 made by ffmpeg in the folder given.</summary>
    private static string MakeAudio(string folder)
    {
        string path = Path.Combine(folder, "tone-" + Guid.NewGuid().ToString("N") + ".mp3");
        // lavfi's sine source makes a 440 Hz tone for 1 s, -ac 1 makes it mono, and the .mp3
        // extension picks the output format. The absolute path means the test needs ffmpeg at
        // /usr/bin.
        using var ffmpeg = Process.Start("/usr/bin/ffmpeg", $"-v error -f lavfi -i sine=frequency=440:duration=1 -ac 1 {path}");
        // Waiting makes sure ffmpeg has finished writing before the path is used.
        ffmpeg.WaitForExit();
        return path;
    }

    /// <summary>
    /// These are offsets of the canonical RIFF WAV header: 20 is the format code (1 for PCM), 22
    /// the channel count and 34 the bits per sample. A mono source must therefore come back with 2
    /// channels.
    /// </summary>
    private static void AssertStereo16BitWav(HttpResponseMessage response, byte[] wav)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("audio/wav", response.Content.Headers.ContentType.MediaType);
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
        Assert.Equal(1, BitConverter.ToInt16(wav, 20));
        Assert.Equal(2, BitConverter.ToInt16(wav, 22));
        Assert.Equal(16, BitConverter.ToInt16(wav, 34));
    }

    [Fact]
    public async Task ConvertWav_FromFileAndFromHttpUrl()
    {
        // The tone is written inside the configured folder, which is the only place the endpoint
        // reads local paths from.
        string audio = MakeAudio(factory.Configuration["ConvertWav:Folder"]);
        var client = factory.CreateClient();
        var response = await client.GetAsync("/api/ConvertWav?url=" + Uri.EscapeDataString(audio));
        AssertStereo16BitWav(response, await response.Content.ReadAsByteArrayAsync());

        // A file outside the folder is refused like a missing one, and so is a host the settings don't list.
        string elsewhere = MakeAudio(Path.GetTempPath());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/ConvertWav?url=" + Uri.EscapeDataString(elsewhere))).StatusCode);
        File.Delete(elsewhere);

        // Binding to port 0 lets the system pick a free port, and the listener is stopped again so
        // HttpListener can take that port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        // The background server answers exactly one request with the tone's bytes.
        var serving = Task.Run(async () =>
        {
            var context = await server.GetContextAsync();
            await context.Response.OutputStream.WriteAsync(await File.ReadAllBytesAsync(audio));
            context.Response.Close();
        });
        response = await client.GetAsync($"/api/ConvertWav?url=http://127.0.0.1:{port}/tone.mp3");
        // Awaiting serving confirms that the endpoint did fetch the URL.
        await serving;
        AssertStereo16BitWav(response, await response.Content.ReadAsByteArrayAsync());
        // The name comes from the URL's last segment with the extension changed: tone.mp3 gives
        // tone.wav.
        Assert.Equal("tone.wav", response.Content.Headers.ContentDisposition.FileName);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/api/ConvertWav?url=http://localhost:{port}/tone.mp3")).StatusCode);
        File.Delete(audio);

        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/ConvertWav?url=/no/such/file.mp3")).StatusCode);
    }

    [Fact]
    public async Task ImportExcelBangTinhCuoc_StoresTheCsvRowsAndAnswersThem()
    {
        // The CSV goes into the configured import folder so the endpoint will read it.
        string csv = Path.Combine(factory.Configuration["ImportExcelBangTinhCuoc:Folder"], "rates-" + Guid.NewGuid().ToString("N") + ".csv");
        await File.WriteAllTextAsync(csv, "NhaCungCap,LoaiMang,GiaNH,GiaSauS,GiaMotS\nViettel,Di động,1200,20,1.5\nVNPT,Cố định,800,15,1\n");
        string id = Guid.NewGuid().ToString("N");
        var client = factory.CreateClient();

        var response = await client.PostAsync("/api/ImportExcelBangTinhCuoc", ProgramFactory.Json(new { id, type = "rates", username = "agent1", fullname = "Agent One", url = csv }));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var answer = JObject.Parse(await response.Content.ReadAsStringAsync());
        // The answer echoes id as fk, type as type and username as create.
        Assert.Equal((id, "rates", "agent1"), ((string)answer["fk"], (string)answer["type"], (string)answer["create"]));
        // Rows come back in file order, with columns mapped GiaNH to giaCuocNH, GiaSauS to
        // giaCuocSauS and GiaMotS to giaCuocMotS.
        Assert.Equal(new[] { "Viettel|Di động|1200|20|1.5", "VNPT|Cố định|800|15|1" },
            answer["chiTiet"].Select(r => string.Join("|", r["nhaCungCap"], r["loaiMang"], r["giaCuocNH"], r["giaCuocSauS"], r["giaCuocMotS"])));

        // A file outside the folder is refused like a missing one.
        string elsewhere = Path.Combine(Path.GetTempPath(), Path.GetFileName(csv));
        // After the move, the first url points outside the folder and the second to a file that no
        // longer exists, and both must get 400.
        File.Move(csv, elsewhere);
        foreach (var url in new[] { elsewhere, csv })
        {
            response = await client.PostAsync("/api/ImportExcelBangTinhCuoc", ProgramFactory.Json(new { id, type = "rates", username = "agent1", fullname = "Agent One", url }));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }
        File.Delete(elsewhere);
    }
}
