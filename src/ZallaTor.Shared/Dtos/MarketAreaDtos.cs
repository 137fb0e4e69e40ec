/*
 * Describes the sales geography as a tree: market areas hold regions, regions hold territories,
 * and each territory lists its zip ranges. Fns.GetTerritoryDetailFromZipcode walks this tree and
 * fills a territory's MarketAreaId and RegionId from its parents.
 */
namespace ZallaTor.Shared.Dtos;

public class MarketAreaDto
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public List<RegionDto> Regions { get; set; } = new();
}

public class RegionDto
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public List<TerritoryDto> Territories { get; set; } = new();
}

public class TerritoryDto
{
    public Guid Id { get; set; }
    public int Code { get; set; }
    public Guid MarketAreaId { get; set; }
    public Guid RegionId { get; set; }
    public List<TerritoryZipCodeDto> TerritoryZipCodes { get; set; } = new();
}

public class TerritoryZipCodeDto
{
    public Guid Id { get; set; }
    /// <summary>
    /// The bounds are strings compared ordinally by the lookup, so leading zeros are kept.
    /// </summary>
    public string ZipFrom { get; set; } = string.Empty;
    public string ZipTo { get; set; } = string.Empty;
}
