// Stand-in for the running SPT server's own version.
namespace SPTarkov.Server.Core;

public static class ServerInfo
{
    public static SemanticVersioning.Version Version { get; } = new("4.0.5");
}
