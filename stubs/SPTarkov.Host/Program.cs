// Stand-in for the SPT server: registers the mod's injectable classes and MudBlazor, serves the
// mod's pages with interactive server rendering, and serves a stand-in of the GitHub releases list.
using LotsofLoot.Services;
using MudBlazor.Services;
using SPTarkov.DI.Annotations;
using SPTarkov.Host.Components;
using SPTarkov.Server.Core.Services;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddMudServices();

var injectables = new[] { typeof(DatabaseService).Assembly, typeof(ConfigService).Assembly }
    .SelectMany(assembly => assembly.GetTypes())
    .Where(type => type.IsDefined(typeof(InjectableAttribute), false));
foreach (var type in injectables)
{
    builder.Services.AddSingleton(type);
}

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapGet("/stub/github/releases", () => Results.File(Path.Combine(AppContext.BaseDirectory, "Data", "releases.json"), "application/json"));
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(ConfigService).Assembly);
app.Run();
