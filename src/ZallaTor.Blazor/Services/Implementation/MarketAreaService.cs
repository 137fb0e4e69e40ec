/*
 * Fetches the market-area list with one GET on "market-area" through IProxy. The result is
 * returned exactly as the proxy deserializes it.
 */
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Services.Interface;
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Blazor.Services.Implementation
{
    public class MarketAreaService : IMarketAreaService
    {
        private readonly IProxy _proxy;
        public MarketAreaService(IProxy proxy)
        {
            _proxy = proxy;
        }

        public async Task<List<MarketAreaDto>> GetMarketAreaAsync()
        {
            return await _proxy.GetAsync<List<MarketAreaDto>>("market-area");
        }
    }
}
