/*
 * Wraps an injected IMemoryCache and records each key written through it in a concurrent
 * dictionary, so entries can later be removed all at once or by substring. GetOrSet and Set both
 * register keys, and Remove and both RemoveAll overloads drop them from both stores. Keys of
 * entries that expire on their own stay listed until a removal call clears them.
 */
using Microsoft.Extensions.Caching.Memory;
using System.Collections.Concurrent;

namespace JalveTra.DataServices;

public class CacheService
{
    private readonly IMemoryCache _cache;
    /// <summary>
    /// The bool values are never read, so this works as a thread-safe set of keys.
    /// </summary>
    private readonly ConcurrentDictionary<string, bool> _keys;

    public CacheService(IMemoryCache memoryCache)
    {
        _cache = memoryCache;
        _keys = new ConcurrentDictionary<string, bool>();
    }

    /// <summary>
    /// 先查询缓存，缓存没有再调用getItemCallback查询并设置响应缓存
    /// </summary>
    /// <param name="cacheKey"></param>
    /// <param name="getItemCallback"></param>
    /// <param name="minutes"></param>
    /// <returns></returns>
    public T GetOrSet<T>(string cacheKey, Func<T> getItemCallback, int minutes = 24 * 60)
    {
        // On a miss, the callback's result is cached for the given minutes, which default to 1440,
        // one day.
        if (!_cache.TryGetValue(cacheKey, out T item))
        {
            item = getItemCallback();
            _cache.Set(cacheKey, item, TimeSpan.FromMinutes(minutes));
            _keys.TryAdd(cacheKey, true);
        }
        return item;
    }

    /// <summary>
    /// 查询缓存，如果没有找到，返回null
    /// </summary>
    /// <param name="cacheKey"></param>
    public T? Get<T>(string cacheKey) where T : class
    {
        if (!_cache.TryGetValue(cacheKey, out T item))
        {
            return null;
        }
        return item;
    }

    /// <summary>
    /// 设置缓存
    /// </summary>
    public void Set<T>(string cacheKey, T obj, int minutes = 24 * 60)
    {
        _cache.Set(cacheKey, obj, TimeSpan.FromMinutes(minutes));
        _keys.TryAdd(cacheKey, true);
    }

    /// <summary>
    /// 删除指定key的缓存
    /// </summary>
    /// <param name="cacheKey"></param>
    public void Remove(string cacheKey)
    {
        _cache.Remove(cacheKey);
        _keys.TryRemove(cacheKey, out _);
    }

    /// <summary>
    /// 清除全部缓存
    /// </summary>
    public void RemoveAll()
    {
        // Only keys written through this class are removed; other entries in the shared cache
        // remain.
        foreach (var key in _keys.Keys)
        {
            _cache.Remove(key);
        }
        _keys.Clear();
    }

    /// <summary>
    /// 根据逻辑删除关键词，清空所有符合关键词的缓存信息
    /// </summary>
    /// <param name="containsKey"></param>
    public void RemoveAll(string containsKey)
    {
        foreach (var key in _keys.Keys)
        {
            // Matching ignores case, so "user" matches "User:42".
            if (key.Contains(containsKey, StringComparison.OrdinalIgnoreCase))
            {
                _cache.Remove(key);
                _keys.TryRemove(key, out _);
            }
        }
    }
}
