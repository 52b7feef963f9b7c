/*
 * Exercises CacheService over an in-memory cache. GetOrSet must call its factory only on a miss.
 * Removal must work by exact key, by a key fragment in any case, and for every entry.
 */
using JalveTra.DataServices;
using Microsoft.Extensions.Caching.Memory;
using Xunit;

namespace DetectChangeIp.Tests
{
    public class CacheServiceTests
    {
        /// <summary>
        /// xUnit builds a new test class instance per test, so each test starts with an empty
        /// cache.
        /// </summary>
        private readonly CacheService _cacheService = new CacheService(new MemoryCache(new MemoryCacheOptions()));

        [Fact]
        public void GetOrSet_CallsTheCallbackOnceAndReturnsTheCachedValueAfter()
        {
            var calls = 0;
            Assert.Equal("1", _cacheService.GetOrSet("LastIp", () => (++calls).ToString()));
            Assert.Equal("1", _cacheService.GetOrSet("LastIp", () => (++calls).ToString()));
            // The first call runs the factory (calls becomes 1, giving "1"); the second returns
            // the cached "1" without running it.
            Assert.Equal(1, calls);
        }

        [Fact]
        public void Remove_RemovesByKeyByFragmentInAnyCaseAndAll()
        {
            _cacheService.Set("LastIp:home", "a");
            _cacheService.Set("lastip:work", "b");
            _cacheService.Set("Other", "c");
            _cacheService.Set("Key", "d");

            // "LASTIP" matches "LastIp:home" and "lastip:work" despite case, but not "Other" or
            // "Key".
            _cacheService.RemoveAll("LASTIP");
            Assert.Null(_cacheService.Get<string>("LastIp:home"));
            Assert.Null(_cacheService.Get<string>("lastip:work"));
            Assert.Equal("c", _cacheService.Get<string>("Other"));

            _cacheService.Remove("Other");
            Assert.Null(_cacheService.Get<string>("Other"));
            Assert.Equal("d", _cacheService.Get<string>("Key"));

            _cacheService.RemoveAll();
            Assert.Null(_cacheService.Get<string>("Key"));
        }
    }
}
