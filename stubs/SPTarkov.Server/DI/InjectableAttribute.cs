// Stand-in for the SPT server's dependency injection marker: the host creates every class that
// carries it as one shared instance.
namespace SPTarkov.DI.Annotations;

[AttributeUsage(AttributeTargets.Class)]
public sealed class InjectableAttribute : Attribute;
