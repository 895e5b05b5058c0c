/*
 * Gets an authenticated proxy server from a remote pool API and caches the list of usable proxies.
 * GetProxyIPAsync reads the cached list, and calls the API when that list is empty or a refresh is
 * forced. It drops entries that expire within a minute and caches the rest until ten minutes
 * before the latest expiry. It then returns the entry with the latest expiry. QgResult and
 * QgProxyInfo hold the deserialized API response, and ProxyServerResponse is what callers and the
 * cache hold.
 */
using System.Net;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RALVAVEX.Cache;
using RALVAVEX.Utility.Extenisons;

namespace RALVAVEX.ExternalApi.Services.Proxy;

public class ProxyServerResponse
{
    public string? Server { get; set; }

    public string? AuthUser { get; set; }
    public string? AuthPass { get; set; }

    public DateTime ExpireTime { get; set; }

    /// <summary>
    /// Valid only while more than one minute remains before ExpireTime, measured in local time.
    /// </summary>
    public bool IsValid => ExpireTime - DateTime.Now > TimeSpan.FromMinutes(1);

    /// <summary>
    /// True when the returned proxy came from the cache, false when it was fetched during this
    /// call.
    /// </summary>
    public bool IsCache { get; set; }
}

/// <summary>
/// 青果ip代理服务
/// </summary>
public class QgIpProxyService : IIPProxyService
{
    private readonly ICacheManager _cacheManager;
    private readonly IConfiguration _configuration;

    private readonly ILogger<QgIpProxyService> _logger;

    public QgIpProxyService(ICacheManager cacheManager, IConfiguration configuration,
        ILogger<QgIpProxyService> logger)
    {
        _cacheManager = cacheManager;
        _configuration = configuration;
        _logger = logger;
    }

    public async Task<ApiResultModel<ProxyServerResponse>> GetProxyIPAsync(bool forceRefresh = false)
    {
        var result = new ApiResultModel<ProxyServerResponse>();

        bool isCache = true;

        string cacheKey = "CH:IPProxy:QGIPList";

        // The loop gives up after four passes (retryCount 0 to 3) that end with no valid proxy.
        int retryCount = 0;

        List<ProxyServerResponse> proxyList;
        while (true)
        {
            proxyList = await _cacheManager.GetAsync<List<ProxyServerResponse>>(cacheKey)
                        ?? new List<ProxyServerResponse>();

            // forceRefresh stays true on every pass, so a forced refresh calls the API on each
            // retry and appends the new entries to whatever the cache held.
            if (!proxyList.HasValue() || forceRefresh)
            {
                // Requests one proxy per API call.
                var getCount = 1;

                string proxyKey = _configuration.GetValue<string>("QgIpApiProxy:Authkey", "");
                string proxyPwd = _configuration.GetValue<string>("QgIpApiProxy:Authpwd", "");
                string apiUrl = _configuration.GetValue<string>("QgIpApiProxy:ApiUrl", "https://share.proxy.qg.net");

                string url = $"{apiUrl}/pool?key={proxyKey}&num={getCount}&area=&isp=0&format=json&distinct=true";
                // Same URL with the key masked, used only in log messages so the key is not
                // written to logs.
                string logUrl = $"{apiUrl}/pool?key=***&num={getCount}&area=&isp=0&format=json&distinct=true";

                var client = new HttpClient();
                var response = await client.GetAsync(url);
                // A non-OK status ends the call with a failure; it is not retried.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    _logger.LogError("获取代理ip异常{url}", logUrl);
                    return result.ToFailResult("获取代理ip异常");
                }

                var responseResult = JsonConvert.DeserializeObject<QgResult>(await response.Content.ReadAsStringAsync());
                // Any code other than "SUCCESS" (case-insensitive) also fails immediately without
                // retry.
                if (!responseResult.Code.Equals("SUCCESS", StringComparison.OrdinalIgnoreCase))
                {
                    _logger.LogError("获取代理ip失败{url}{@response}", logUrl, responseResult);
                    return result.ToFailResult("获取代理ip失败");
                }

                for (var i = 0; i < responseResult.Data.Count; i++)
                {
                    var proxy = responseResult.Data[i];

                    proxyList.Add(new ProxyServerResponse
                    {
                        Server = proxy.Server,
                        ExpireTime = proxy.Deadline,
                        AuthUser = proxyKey,
                        AuthPass = proxyPwd
                    });
                }

                isCache = false;
            }

            // If the API also returned nothing, stop at once instead of retrying.
            if (!proxyList.HasValue())
            {
                break;
            }

            proxyList = proxyList.Where(r => r.IsValid).ToList();

            if (proxyList.Count > 0)
            {
                // The cache lifetime is the latest expiry minus ten minutes. A proxy expiring at
                // 12:30 and fetched at 12:00 is cached for 20 minutes, while one expiring within
                // ten minutes is returned but not cached.
                var cacheTime = proxyList.OrderByDescending(r => r.ExpireTime).First().ExpireTime - DateTime.Now.AddMinutes(10);
                if (cacheTime > TimeSpan.Zero)
                    await _cacheManager.SetAsync(cacheKey, proxyList, cacheTime);

                result.Data = proxyList.OrderByDescending(r => r.ExpireTime).First();
                result.Data.IsCache = isCache;

                return result;
            }

            // Every entry was expired or near expiry, so clearing the cache makes the next pass
            // fetch from the API.
            _cacheManager.Remove(cacheKey);


            if (retryCount >= 3) break;

            retryCount++;
        }


        return result.ToFailResult("没有找到代理");
    }
}

public class QgResult
{
    public string? Code { get; set; }
    public List<QgProxyInfo>? Data { get; set; }
    public string? request_id { get; set; }
}

public class QgProxyInfo
{
    public string? Proxy_ip { get; set; }
    public string? Server { get; set; }
    public string? Area { get; set; }
    public string? Isp { get; set; }
    /// <summary>
    /// Copied into ProxyServerResponse.ExpireTime, which drives validity and cache lifetime.
    /// </summary>
    public DateTime Deadline { get; set; }
}
