namespace LotsofLoot.Models.Web;

/// <summary>The section of the editor a page belongs to, marked in the appbar.</summary>
public enum BasePage
{
    None,
    Home,
    Settings
}

/// <summary>One appbar entry: a link, or a menu of child links when it has children.</summary>
public class NavItem
{
    public required string Title { get; init; }
    public string? Href { get; init; }
    public BasePage BasePage { get; init; }
    public IReadOnlyList<NavItem> Children { get; init; } = [];
}
