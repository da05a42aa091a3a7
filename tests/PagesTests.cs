/*
 * Checks that known paths render their own HTML view and that any other path falls back to the
 * single-page app shell, which contains the root div.
 */
using Xunit;

namespace Tests;

[Collection("Program")]
public class PagesTests(ProgramFactory factory)
{
    [Theory]
    [InlineData("/Sales", "<h1>Sales</h1>")]
    [InlineData("/PrivateService", "<h1>PrivateService</h1>")]
    [InlineData("/any/other/path", "<div id=\"root\">")]
    public async Task Get_RendersTheViewOrFallsToTheSinglePageApp(string path, string expected)
    {
        // The default client sends no credentials, so these pages are reached anonymously.
        var response = await factory.CreateClient().GetAsync(path);
        response.EnsureSuccessStatusCode();
        Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
        Assert.Contains(expected, await response.Content.ReadAsStringAsync());
    }
}
