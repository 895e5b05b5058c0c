/*
 * Builds a dependency-injection container from command-line settings, resolves the crawler and OCR
 * services to print their concrete types, then asks a scoped proxy service for a proxy three times
 * and prints each result as JSON.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RALVAVEX.Cache;
using RALVAVEX.ExternalApi;
using RALVAVEX.ExternalApi.Services.OCR;
using RALVAVEX.ExternalApi.Services.Proxy;
using RALVAVEX.ExternalApi.Services.Spider;

var configuration = new ConfigurationBuilder().AddCommandLine(args).Build();
using var provider = new ServiceCollection()
    .AddSingleton<IConfiguration>(configuration)
    .AddLogging(builder => builder.AddConsole())
    .AddMemoryCache()
    .AddSingleton<ICacheManager, MemoryCacheManager>()
    .AddSpiderService(configuration)
    .AddOCRService(configuration)
    .AddIPProxyService()
    .BuildServiceProvider();

Console.WriteLine(provider.GetRequiredService<CrawlerHelper>().GetType());
Console.WriteLine(provider.GetRequiredService<IOcrService>().GetType());

using var scope = provider.CreateScope();
var proxyService = scope.ServiceProvider.GetRequiredService<IIPProxyService>();
// There are two plain calls and then a forced refresh. The tests expect the second call to be
// served from cache and the third to fetch a new proxy.
foreach (var forceRefresh in new[] { false, false, true })
{
    Console.WriteLine(JsonConvert.SerializeObject(await proxyService.GetProxyIPAsync(forceRefresh)));
}
