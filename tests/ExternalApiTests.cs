/*
 * Runs the proxy API program as a child process shared by the test class and checks the registered
 * services against it. Each test builds its own provider from in-memory settings that point at
 * that process, then resolves the proxy service from a scope. The tests cover caching, forced
 * refresh, failure messages, and dropping a cached proxy that is near its deadline.
 */
using System.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RALVAVEX.Cache;
using RALVAVEX.ExternalApi.Services.OCR;
using RALVAVEX.ExternalApi.Services.Proxy;
using RALVAVEX.ExternalApi.Services.Spider;
using Xunit;

namespace RALVAVEX.ExternalApi.Tests;

public sealed class QgProxyApiFixture : IDisposable
{
    private readonly Process _process;

    public string Url { get; }

    public QgProxyApiFixture() : this("") { }

    internal QgProxyApiFixture(string args)
    {
        // Port 0 lets the server pick a free port. Requests must match the key passed here, and
        // extra arguments such as --Minutes change each proxy's deadline.
        _process = Process.Start(new ProcessStartInfo("dotnet", $"QgProxyApi.dll --urls http://127.0.0.1:0 --Key {ExternalApiTests.Key} {args}")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true
        })!;
        string? line;
        // Blocks until the server logs its listening address. If the process ends without that
        // line, line is null and the constructor throws.
        while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains("Now listening on: ")) { }
        Url = line![line.IndexOf("http")..];
        // Keeps draining stdout so the child process never stalls on a full output pipe.
        _ = _process.StandardOutput.ReadToEndAsync();
    }

    public void Dispose() => _process.Kill();
}

public class ExternalApiTests : IClassFixture<QgProxyApiFixture>
{
    public const string Key = "test-key";

    private readonly QgProxyApiFixture _api;

    public ExternalApiTests(QgProxyApiFixture api)
    {
        _api = api;
    }

    private ServiceProvider Provider(string key, string path = "", string? url = null)
    {
        // For example, Provider(Key, "/missing") sets ApiUrl to the fixture's URL plus /missing, a
        // path the API program does not map.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["QgIpApiProxy:Authkey"] = key,
            ["QgIpApiProxy:Authpwd"] = "pwd",
            ["QgIpApiProxy:ApiUrl"] = (url ?? _api.Url) + path
        }).Build();
        return new ServiceCollection()
            .AddSingleton<IConfiguration>(configuration)
            .AddLogging()
            .AddMemoryCache()
            .AddSingleton<ICacheManager, MemoryCacheManager>()
            .AddSpiderService(configuration)
            .AddOCRService(configuration)
            .AddIPProxyService()
            .BuildServiceProvider();
    }

    private static IIPProxyService ProxyService(ServiceProvider provider) =>
        provider.CreateScope().ServiceProvider.GetRequiredService<IIPProxyService>();

    [Fact]
    public void RegistersTheServices()
    {
        var provider = Provider(Key);
        Assert.NotNull(provider.GetRequiredService<CrawlerHelper>());
        Assert.IsType<BaimiaoOcrService>(provider.GetRequiredService<IOcrService>());
        Assert.IsType<QgIpProxyService>(ProxyService(provider));
    }

    [Fact]
    public async Task GetsAProxyThenTheCachedOneThenAFetchedOne()
    {
        var service = ProxyService(Provider(Key));
        var first = await service.GetProxyIPAsync();
        Assert.True(first.Success);
        // The API program hands out addresses of the form 127.0.x.y, so any freshly fetched proxy
        // starts with 127.
        Assert.StartsWith("127.", first.Data!.Server);
        Assert.False(first.Data.IsCache);
        Assert.Equal(Key, first.Data.AuthUser);

        var second = await service.GetProxyIPAsync();
        Assert.True(second.Data!.IsCache);
        Assert.Equal(first.Data.Server, second.Data.Server);

        Assert.False((await service.GetProxyIPAsync(true)).Data!.IsCache);
    }

    [Fact]
    public async Task GetsAProxyThatExpiresWithinTenMinutes()
    {
        // Starts a separate process whose proxies expire after 5 minutes. The service is still
        // expected to return one, freshly fetched.
        using var api = new QgProxyApiFixture("--Minutes 5");
        var result = await ProxyService(Provider(Key, url: api.Url)).GetProxyIPAsync();
        Assert.True(result.Success);
        Assert.False(result.Data!.IsCache);
    }

    [Theory]
    [InlineData("wrong-key", "", "获取代理ip失败")]
    [InlineData(Key, "/missing", "获取代理ip异常")]
    public async Task FailsWhenTheApiRefuses(string key, string path, string message)
    {
        var result = await ProxyService(Provider(key, path)).GetProxyIPAsync();
        Assert.False(result.Success);
        Assert.Equal(message, result.Message);
    }

    [Fact]
    public async Task DropsACachedProxyNearItsDeadline()
    {
        var provider = Provider(Key);
        var expiring = new ProxyServerResponse { Server = "expiring", ExpireTime = DateTime.Now.AddSeconds(30) };
        // Seeds the cache key the service reads with a proxy 30 seconds from expiry. The service
        // must skip it and fetch a new one.
        await provider.GetRequiredService<ICacheManager>().SetAsync("CH:IPProxy:QGIPList", new List<ProxyServerResponse> { expiring }, TimeSpan.FromMinutes(5));

        var result = await ProxyService(provider).GetProxyIPAsync();
        Assert.NotEqual("expiring", result.Data!.Server);
        Assert.False(result.Data.IsCache);
    }
}
