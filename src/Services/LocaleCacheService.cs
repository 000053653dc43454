using SPTarkov.DI.Annotations;
using SPTarkov.Server.Core.Models.Common;
using SPTarkov.Server.Core.Services;

namespace LotsofLoot.Services;

/// <summary>English names of the server's items and item groups, built once from its database.</summary>
[Injectable]
public class LocaleCacheService
{
    private readonly Dictionary<MongoId, string> itemNames = [];
    private readonly Dictionary<MongoId, string> itemGroupNames = [];

    public LocaleCacheService(DatabaseService databaseService)
    {
        var locale = databaseService.GetEnglishLocale();
        foreach (var (id, template) in databaseService.GetItems())
        {
            var names = template.Type == "Node" ? itemGroupNames : itemNames;
            names[id] = locale.GetValueOrDefault($"{id} Name", id);
        }
    }

    /// <summary>An item's name, or the id itself when it is no known item id.</summary>
    public string FetchLocale(string id) => Fetch(itemNames, id);

    /// <summary>An item group's name, or the id itself when it is no known group id.</summary>
    public string FetchItemGroupLocale(string id) => Fetch(itemGroupNames, id);

    public IEnumerable<MongoId> FetchCacheKeys() => itemNames.Keys;

    public IEnumerable<MongoId> FetchItemGroupCacheKeys() => itemGroupNames.Keys;

    private static string Fetch(Dictionary<MongoId, string> names, string id) =>
        MongoId.IsValidMongoId(id) && names.TryGetValue(new MongoId(id), out var name) ? name : id;
}
