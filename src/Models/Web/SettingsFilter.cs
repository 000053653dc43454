namespace LotsofLoot.Models.Web;

public static class SettingsFilter
{
    /// <summary>True for a blank filter, otherwise when any field contains the trimmed filter, ignoring letter case.</summary>
    public static bool Matches(string? filter, params string?[] fields) =>
        string.IsNullOrWhiteSpace(filter)
        || fields.Any(field => field?.Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase) == true);
}
