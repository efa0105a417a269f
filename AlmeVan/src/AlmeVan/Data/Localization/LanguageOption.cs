namespace AlmeVan.Data.Localization;

/// <summary>One language the interface can show: its code in Loc's table and its own name.</summary>
public sealed class LanguageOption
{
    public string Code { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
}
