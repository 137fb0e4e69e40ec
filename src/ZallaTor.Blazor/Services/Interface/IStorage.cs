/*
 * Asynchronous key-value storage holding strings under free-form string keys or StorageKeys enum
 * values. Enum-keyed entries can also be set from any object, and read back as a typed value that
 * may be null.
 */
namespace ZallaTor.Services.Interface

{
    public enum StorageKeys
    {
        Profile,
        Token,
        CurrentPage,
        CartBasket,
        SuspendedOrder
    }

    public interface IStorage
    {
        Task<string?> Get(string key);
        Task<string?> Get(StorageKeys key);

        Task<T?> Get<T>(StorageKeys key);

        Task Set(string key, string data);
        Task Set(StorageKeys key, string data);
        Task Set(StorageKeys key, object data);
        Task Remove(string key);
        Task Remove(StorageKeys key);
    }
}
