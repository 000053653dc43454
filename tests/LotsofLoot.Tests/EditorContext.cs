using LotsofLoot.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MudBlazor;
using MudBlazor.Services;
using SPTarkov.Server.Core.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LotsofLoot.Tests;

/// <summary>
/// Joins the mod's services as the host does, on a temporary copy of the shipped config.json and presets.
/// </summary>
public abstract class EditorContext : BunitContext
{
    protected readonly string ModFolder = Directory.CreateTempSubdirectory("lotsofloot-").FullName;
    protected readonly ConfigService ConfigService;

    protected EditorContext(string? releaseFeedUrl = null)
    {
        File.Copy(Path.Combine(AppContext.BaseDirectory, "config.json"), ModFile("config.json"));
        Directory.CreateDirectory(ModFile("Presets"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Presets", "default.json"), ModFile("Presets/default.json"));

        ConfigService = new ConfigService(NullLogger<ConfigService>.Instance, ModFolder);
        Services.AddSingleton(typeof(ILogger<>), typeof(NullLogger<>));
        Services.AddSingleton(ConfigService);
        Services.AddSingleton(new LocaleCacheService(new DatabaseService()));
        Services.AddSingleton(FeedSettings(releaseFeedUrl));
        Services.AddSingleton<GitHubReleaseService>();
        Services.AddMudServices();
        JSInterop.Mode = JSRuntimeMode.Loose;
        Popovers = Render<MudPopoverProvider>();
    }

    /// <summary>Where MudBlazor renders open menus and autocomplete lists.</summary>
    protected IRenderedComponent<MudPopoverProvider> Popovers { get; }

    protected static IConfiguration FeedSettings(string? releaseFeedUrl) =>
        new ConfigurationBuilder().AddInMemoryCollection([new(GitHubReleaseService.FeedUrlSetting, releaseFeedUrl)]).Build();

    protected string ModFile(string relativePath) => Path.Combine(ModFolder, relativePath);

    protected string ReadModFile(string relativePath) => File.ReadAllText(ModFile(relativePath));

    protected override void Dispose(bool disposing)
    {
        if (!disposing)
        {
            base.Dispose(disposing);
            return;
        }

        // MudBlazor's services dispose only asynchronously.
        DisposeAsync().AsTask().GetAwaiter().GetResult();
        Directory.Delete(ModFolder, recursive: true);
    }
}
