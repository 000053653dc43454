namespace LotsofLoot;

/// <summary>The mod's metadata as the server lists it.</summary>
public record LotsofLootMetadata
{
    public SemanticVersioning.Version Version { get; init; } = new("3.2.0");
}
