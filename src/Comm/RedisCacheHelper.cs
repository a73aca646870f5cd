/*
 * Caches values in Redis as JSON strings under string keys. It uses one shared StackExchange.Redis
 * connection, opened on first use from the RedisServer setting. Add stores a value until an
 * absolute time, Get deserializes it, and Remove deletes the key.
 */
using System;
using System.Configuration;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace AppWebService.Comm
{
    /// <summary>
    /// Redis 缓存，值以 JSON 保存
    /// </summary>
    public class RedisCacheHelper
    {
        /// <summary>
        /// Lazy is thread-safe by default, so concurrent first calls connect only once. A failed
        /// Connect is cached by Lazy and rethrown on every later use.
        /// </summary>
        private static readonly Lazy<ConnectionMultiplexer> connection = new Lazy<ConnectionMultiplexer>(
            () => ConnectionMultiplexer.Connect(ConfigurationManager.AppSettings["RedisServer"]));

        private static IDatabase Db
        {
            get { return connection.Value.GetDatabase(); }
        }

        public static T Get<T>(string key)
        {
            RedisValue value = Db.StringGet(key);
            // A missing key gives default(T). For value types a stored 0 and a miss therefore look
            // the same.
            if (value.IsNullOrEmpty)
                return default(T);
            return JsonConvert.DeserializeObject<T>(value);
        }

        public static bool Add<T>(string key, T value, DateTime expiry)
        {
            // The absolute expiry becomes a time-to-live measured from local now.
            // DateTime.Now.AddMinutes(30) gives 30 minutes, so callers must pass local time.
            return Db.StringSet(key, JsonConvert.SerializeObject(value), expiry - DateTime.Now);
        }

        public static bool Remove(string key)
        {
            return Db.KeyDelete(key);
        }
    }
}
