using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using RabbitMQ.Client;
using Xunit;

namespace Tests;

/// <summary>
/// The program as Program.CreateHostBuilder joins it, run as a user runs it (Production), with its own appsettings.json.
/// </summary>
public class ProgramFactory : WebApplicationFactory<BrivoLix.Program>
{
    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseEnvironment("Production");

    public IConfiguration Configuration => Services.GetRequiredService<IConfiguration>();

    /// <summary>A client sending the Basic credentials of the settings section given.</summary>
    public HttpClient Basic(string section)
    {
        var client = CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
            Convert.ToBase64String(Encoding.UTF8.GetBytes(Configuration[section + ":Username"] + ":" + Configuration[section + ":Password"])));
        return client;
    }

    private IConnection rabbit;

    /// <summary>A channel on the RabbitMQ broker the settings name.</summary>
    public IModel Rabbit()
    {
        rabbit ??= new ConnectionFactory
        {
            Port = int.Parse(Configuration["RabbitMQ:Port"]),
            UserName = Configuration["RabbitMQ:UserName"],
            Password = Configuration["RabbitMQ:Password"]
        }.CreateConnection(Configuration["RabbitMQ:Hostname"].Split(';'));
        return rabbit.CreateModel();
    }

    protected override void Dispose(bool disposing)
    {
        rabbit?.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>The next message on the queue, waiting up to five seconds for it.</summary>
    public static async Task<string> Next(IModel channel, string queue)
    {
        for (int i = 0; i < 50; i++)
        {
            var message = channel.BasicGet(queue, true);
            if (message != null) return Encoding.UTF8.GetString(message.Body.ToArray());
            await Task.Delay(100);
        }
        return null;
    }

    public static StringContent Json(object body) => new(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
}

[CollectionDefinition("Program")]
public class ProgramCollection : ICollectionFixture<ProgramFactory>
{
}
