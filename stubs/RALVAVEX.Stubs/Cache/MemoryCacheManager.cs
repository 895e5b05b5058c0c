// Stand-in for the maker's RALVAVEX.Cache package: an ICacheManager that hands on to IMemoryCache.
using Microsoft.Extensions.Caching.Memory;

namespace RALVAVEX.Cache;

public class MemoryCacheManager : ICacheManager
{
    private readonly IMemoryCache _memoryCache;

    public MemoryCacheManager(IMemoryCache memoryCache)
    {
        _memoryCache = memoryCache;
    }

    public Task<T?> GetAsync<T>(string key) => Task.FromResult(_memoryCache.Get<T>(key));

    public Task SetAsync<T>(string key, T value, TimeSpan expiration)
    {
        _memoryCache.Set(key, value, expiration);
        return Task.CompletedTask;
    }

    public void Remove(string key) => _memoryCache.Remove(key);
}
