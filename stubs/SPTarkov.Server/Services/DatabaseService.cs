// Stand-in for the SPT server's database access: the item templates and the English locale, read
// from the small data files in Data/ instead of the game's database.
using System.Text.Json;
using SPTarkov.DI.Annotations;
using SPTarkov.Server.Core.Models.Common;

namespace SPTarkov.Server.Core.Services;

/// <summary>An item template: "Item" for a real item, "Node" for a group of items.</summary>
public sealed record TemplateItem(string Type);

[Injectable]
public class DatabaseService
{
    private static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data");

    public Dictionary<MongoId, TemplateItem> GetItems() => Read<Dictionary<MongoId, TemplateItem>>("items.json");

    /// <summary>Locale texts by key, such as "&lt;id&gt; Name" for an item's name.</summary>
    public Dictionary<string, string> GetEnglishLocale() => Read<Dictionary<string, string>>("locale_en.json");

    private static T Read<T>(string file) =>
        JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(DataFolder, file)), JsonSerializerOptions.Web)!;
}
