using SPTarkov.Server.Core.Models.Common;

namespace LotsofLoot.Models.Preset;

/// <summary>One loot preset, as stored in Presets/&lt;name&gt;.json. Per-map values are keyed by map id.</summary>
public class LotsofLootPresetConfig
{
    public GeneralConfig General { get; set; } = new();
    public MarkedRoomConfig MarkedRoomConfig { get; set; } = new();
    public RefRoomConfig RefRoomConfig { get; set; } = new();
    public Dictionary<MongoId, double> ChangeRelativeProbabilityInPool { get; set; } = [];
    public Dictionary<MongoId, double> ChangeProbabilityOfPool { get; set; } = [];
    public Dictionary<MongoId, double> Containers { get; set; } = [];
    public Dictionary<string, double> LooseLootMultiplier { get; set; } = [];
    public Dictionary<string, double> StaticLootMultiplier { get; set; } = [];
    public Dictionary<string, int> Limits { get; set; } = [];
    public LootInLooseContainerConfig LootinLooseContainer { get; set; } = new();
}

public class GeneralConfig
{
    public bool AllowLootOverlay { get; set; }
    public bool RemoveBackpackRestrictions { get; set; }
    public bool DisableFleaRestrictions { get; set; }
    public bool RustedKeyRoomIncludesKeycards { get; set; }
    public bool ItemWeights { get; set; }
    public Dictionary<MongoId, double> PriceCorrection { get; set; } = [];
    public bool LootContainersRandom { get; set; }
    public bool ReduceLowLooseLootRolls { get; set; }
    public double ReduceLowLooseLootRollsAmount { get; set; }
}

public class MarkedRoomConfig
{
    public Dictionary<MongoId, double> ExtraItems { get; set; } = [];
    public Dictionary<MongoId, double> ItemGroups { get; set; } = [];
    public Dictionary<string, double> Multiplier { get; set; } = [];
}

public class RefRoomConfig
{
    public Dictionary<MongoId, double> ItemGroups { get; set; } = [];
    public Dictionary<string, double> Multiplier { get; set; } = [];
}

public class LootInLooseContainerConfig
{
    public double LootInContainerModifier { get; set; }
    public double LootInBackpackModifier { get; set; }
    public Dictionary<MongoId, LootInLooseContainerSpawnLimit> SpawnLimits { get; set; } = [];
    public Dictionary<MongoId, List<MongoId>> Blacklist { get; set; } = [];
}

/// <summary>How many keys and keycards a loose container may hold; null means no limit.</summary>
public class LootInLooseContainerSpawnLimit
{
    public int? Keys { get; set; }
    public int? Keycards { get; set; }
}
