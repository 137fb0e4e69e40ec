/*
 * Keeps strings in browser local storage, keyed by plain strings or by StorageKeys member names.
 * The typed overloads turn objects to and from JSON.
 */
using System.Text.Json;
using Blazored.LocalStorage;
using ZallaTor.Services.Interface;
using ZallaTor.Shared.Utils;

namespace ZallaTor.Blazor.Services.Implementation
{
    public class Storage : IStorage
    {
        private readonly ILocalStorageService _localStorage;

        public Storage(ILocalStorageService localStorage)
        {
            _localStorage = localStorage;
        }

        public async Task<string?> Get(string key) => await _localStorage.GetItemAsStringAsync(key);

        public Task<string?> Get(StorageKeys key) => Get(key.ToString());

        public async Task<T?> Get<T>(StorageKeys key)
        {
            var data = await Get(key);
            // A missing or empty entry gives default instead of a JSON parse error, but text that
            // is not valid JSON for T still throws.
            return string.IsNullOrEmpty(data) ? default : JsonSerializer.Deserialize<T>(data);
        }

        public async Task Set(string key, string data) => await _localStorage.SetItemAsStringAsync(key, data);

        public Task Set(StorageKeys key, string data) => Set(key.ToString(), data);

        /// <summary>
        /// Objects go through Fns.SerializeObject, so Get&lt;T&gt; reads them back with the same
        /// System.Text.Json defaults.
        /// </summary>
        public Task Set(StorageKeys key, object data) => Set(key.ToString(), Fns.SerializeObject(data));

        public async Task Remove(string key) => await _localStorage.RemoveItemAsync(key);

        public Task Remove(StorageKeys key) => Remove(key.ToString());
    }
}
