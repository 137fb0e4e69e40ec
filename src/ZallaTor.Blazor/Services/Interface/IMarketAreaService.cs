/*
 * Exposes one asynchronous call that returns the list of market areas.
 */
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Blazor.Services.Interface
{
    public interface IMarketAreaService
    {
        Task<List<MarketAreaDto>> GetMarketAreaAsync();
    }
}
