/*
 * Registers the crawler, OCR and IP proxy services in the dependency-injection container, as
 * extension methods on IServiceCollection. The spider and OCR entry points first bind a
 * configuration section to their options type. They then call a private helper that adds the
 * service and returns the same collection, so calls can be chained. The proxy registration takes
 * no configuration because its implementation receives IConfiguration and reads its settings at
 * call time.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RALVAVEX.ExternalApi.Models.Request.OCR;
using RALVAVEX.ExternalApi.Models.Request.Spider;
using RALVAVEX.ExternalApi.Services.OCR;
using RALVAVEX.ExternalApi.Services.Proxy;
using RALVAVEX.ExternalApi.Services.Spider;

namespace RALVAVEX.ExternalApi;

/// <summary>
/// 内部服务注册类
/// </summary>
public static class ServiceBuilderExtensions
{
    #region 爬虫服务

    public static IServiceCollection AddSpiderService(this IServiceCollection services, IConfiguration configuration)
    {
        // Binds the "SpiderService" section to SpiderOptions for the options pattern; a missing
        // section leaves the defaults.
        services.Configure<SpiderOptions>(configuration.GetSection("SpiderService"));
        return AddSpiderServices(services);
    }

    /// <summary>
    /// 注册爬虫服务
    /// </summary>
    /// <param name="services"></param>
    /// <returns></returns>
    static IServiceCollection AddSpiderServices(IServiceCollection services)
    {
        // A single CrawlerHelper instance is shared for the application's lifetime.
        services.AddSingleton<CrawlerHelper>();

        return services;
    }

    #endregion

    #region OCR 服务

    public static IServiceCollection AddOCRService(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<OCROptions>(configuration.GetSection("OCRService"));
        return AddOCRServices(services);
    }

    /// <summary>
    /// 注册OCR服务
    /// </summary>
    /// <param name="services"></param>
    /// <returns></returns>
    static IServiceCollection AddOCRServices(IServiceCollection services)
    {
        // IOcrService resolves to one shared BaimiaoOcrService instance.
        services.AddSingleton<IOcrService, BaimiaoOcrService>();

        return services;
    }

    #endregion
    #region IP代理

    /// <summary>
    /// 注册IP代理服务
    /// </summary>
    /// <param name="services"></param>
    /// <returns> </returns>
    public static IServiceCollection AddIPProxyService(this IServiceCollection services)
    {
        // Each scope gets its own QgIpProxyService; proxies are shared across scopes only through
        // the cache.
        services.AddScoped<IIPProxyService, QgIpProxyService>();

        return services;
    }

    #endregion
}
