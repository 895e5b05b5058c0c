// Stand-in for the maker's RALVAVEX.Cache package (not served by any registry): the calls QgIpProxyService makes.
namespace RALVAVEX.Cache;

public interface ICacheManager
{
    Task<T?> GetAsync<T>(string key);

    Task SetAsync<T>(string key, T value, TimeSpan expiration);

    void Remove(string key);
}
