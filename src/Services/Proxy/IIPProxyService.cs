/*
 * Defines how to get a proxy server, optionally bypassing any cached one.
 */
namespace RALVAVEX.ExternalApi.Services.Proxy;

/// <summary>IP代理服务</summary>
public interface IIPProxyService
{
    Task<ApiResultModel<ProxyServerResponse>> GetProxyIPAsync(bool forceRefresh = false);
}
