using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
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

    public static StringContent Json(object body) => new(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
}

[CollectionDefinition("Program")]
public class ProgramCollection : ICollectionFixture<ProgramFactory>
{
}
