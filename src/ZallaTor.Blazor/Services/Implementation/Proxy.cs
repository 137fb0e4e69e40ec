/*
 * Sends every API call through one private SendAsync, which adds the stored token as a Bearer
 * header when there is one. On a non-success status it stores the response body in ErrorMessage,
 * or the reason phrase when the body is blank. It also shows that message through a JS error
 * helper and returns default. ErrorMessage is cleared at the start of each call, so it describes
 * only the latest request.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.JSInterop;
using ZallaTor.Blazor.Extensions;
using ZallaTor.Services.Interface;

namespace ZallaTor.Blazor.Services.Implementation
{
    public class Proxy : IProxy
    {
        private readonly HttpClient _httpClient;
        private readonly IStorage _storage;
        private readonly IJSRuntime _jsRuntime;

        public Proxy(HttpClient httpClient, IStorage storage, IJSRuntime jsRuntime)
        {
            _httpClient = httpClient;
            _storage = storage;
            _jsRuntime = jsRuntime;
        }

        public string? ErrorMessage { get; private set; }

        public Task<TResponse?> GetAsync<TResponse>(string url) => SendAsync<TResponse>(HttpMethod.Get, url, null);

        public Task<TResponse?> PostAsync<TResponse>(string url) => SendAsync<TResponse>(HttpMethod.Post, url, null);

        public Task<TResponse?> PostAsync<TResponse, TRequest>(string url, TRequest request) => SendAsync<TResponse>(HttpMethod.Post, url, JsonContent.Create(request));

        public Task<TResponse?> UpdateAsync<TResponse, TRequest>(string url, TRequest request) => SendAsync<TResponse>(HttpMethod.Put, url, JsonContent.Create(request));

        public Task<TResponse?> UpdateAsync<TResponse>(string url) => SendAsync<TResponse>(HttpMethod.Put, url, null);

        /// <summary>
        /// The parsed body is discarded; object only fills SendAsync's type parameter.
        /// </summary>
        public Task DeleteAsync(string url) => SendAsync<object>(HttpMethod.Delete, url, null);

        public Task<TResponse?> PatchAsync<TResponse, TRequest>(string url, TRequest request) => SendAsync<TResponse>(HttpMethod.Patch, url, JsonContent.Create(request));

        private async Task<TResponse?> SendAsync<TResponse>(HttpMethod method, string url, HttpContent? content)
        {
            ErrorMessage = null;
            // Disposing the request also disposes any JSON content passed in.
            using var request = new HttpRequestMessage(method, url) { Content = content };
            // The token is read from storage on every request, so signing in or out takes effect
            // on the next call without rebuilding the client.
            var token = await _storage.Get(StorageKeys.Token);
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            using var response = await _httpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                var message = await response.Content.ReadAsStringAsync();
                ErrorMessage = string.IsNullOrWhiteSpace(message) ? response.ReasonPhrase : message;
                _jsRuntime.ShowError(ErrorMessage ?? string.Empty);
                return default;
            }

            // A reply whose Content-Length is 0, such as a 204, returns default without parsing. A
            // reply with no length header still goes to the JSON reader.
            return response.Content.Headers.ContentLength == 0 ? default : await response.Content.ReadFromJsonAsync<TResponse>();
        }
    }
}
