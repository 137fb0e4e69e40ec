/*
 * Generic request abstraction: Post, Get, Update and Patch return a typed response that may be
 * null. Delete returns nothing, and ErrorMessage exposes a nullable error text.
 */
namespace ZallaTor.Services.Interface
{
    public interface IProxy
    {
        string? ErrorMessage { get; }
        Task<TResponse?> PostAsync<TResponse>(string url);
        Task<TResponse?> PostAsync<TResponse, TRequest>(string url, TRequest request);
        Task<TResponse?> GetAsync<TResponse>(string url);
        Task<TResponse?> UpdateAsync<TResponse, TRequest>(string url, TRequest request);
        Task<TResponse?> UpdateAsync<TResponse>(string url);
        Task DeleteAsync(string url);
        Task<TResponse?> PatchAsync<TResponse, TRequest>(string url, TRequest request);
    }
}
