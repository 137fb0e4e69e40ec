/*
 * Validation, JSON and lookup helpers: an email shape check, the serializer wrapper that Storage
 * uses, and a zip-code lookup over the market area tree.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Shared.Utils;

public static class Fns
{
    public static bool ValidateEmail(string? email) =>
        !string.IsNullOrWhiteSpace(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    public static string SerializeObject(object? value) => JsonSerializer.Serialize(value);

    // The territory whose zip range holds the postal code, with its market area and region set; null when none does.
    public static TerritoryDto? GetTerritoryDetailFromZipcode(List<MarketAreaDto> marketAreas, string? postalCode)
    {
        var code = postalCode?.Trim();
        if (string.IsNullOrEmpty(code)) return null;

        foreach (var marketArea in marketAreas)
            foreach (var region in marketArea.Regions)
                foreach (var territory in region.Territories)
                {
                    // An inclusive ordinal range test on strings, compared character by character:
                    // 12345 falls in 12000 to 12999 because it sorts at or after the start and at
                    // or before the end.
                    if (!territory.TerritoryZipCodes.Any(z => string.CompareOrdinal(z.ZipFrom, code) <= 0 && string.CompareOrdinal(code, z.ZipTo) <= 0))
                        continue;

                    // Sets the parent ids on the territory object inside the caller's list, so the
                    // change stays after the call. The first match in tree order wins.
                    territory.MarketAreaId = marketArea.Id;
                    territory.RegionId = region.Id;
                    return territory;
                }

        return null;
    }
}
