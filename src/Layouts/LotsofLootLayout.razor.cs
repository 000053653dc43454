/*
 * Defines the layout's fixed navigation menu and takes the page body as a required child fragment,
 * with a Home link and a Settings group holding four child links.
 */
using LotsofLoot.Models.Web;
using Microsoft.AspNetCore.Components;

namespace LotsofLoot.Web.Layouts;

/// <summary>
///     Top-level layout for LotsofLoot pages. Provides the common <c>lotsofloot-page</c>
///     wrapper, container, and appbar shell.
/// </summary>
public partial class LotsofLootLayout : ComponentBase
{
    /// <summary>
    /// Static, so the list is built once and shared by every instance of the layout.
    /// </summary>
    private static readonly IReadOnlyList<NavItem> MenuItems =
    [
        new()
        {
            Title = "Home",
            Href = "/lotsofloot",
            BasePage = BasePage.Home
        },
        new()
        {
            Title = "Settings",
            BasePage = BasePage.Settings,
            Children =
            [
                new NavItem
                {
                    // Each child link carries the same BasePage as its Settings parent, which
                    // itself sets no Href.
                    Title = "Presets",
                    Href = "/lotsofloot/settings/presets",
                    BasePage = BasePage.Settings
                },
                new NavItem
                {
                    Title = "General",
                    Href = "/lotsofloot/settings/general",
                    BasePage = BasePage.Settings
                },
                new NavItem
                {
                    Title = "Loot",
                    Href = "/lotsofloot/settings/loot",
                    BasePage = BasePage.Settings
                },
                new NavItem
                {
                    Title = "Pools & Containers",
                    Href = "/lotsofloot/settings/pools",
                    BasePage = BasePage.Settings
                }
            ]
        }
    ];

    /// <summary>
    /// EditorRequired only raises a compile-time warning when a caller omits it, and default! hides
    /// the nullable warning, so the property stays null until the parent assigns it.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public RenderFragment ChildContent { get; set; } = default!;
}
