/*
 * Checks how AppXCatalog.Lookup rates package names. The lookup is expected to ignore case and to
 * sort names into Safe, Risky and Protected, with Unknown for unlisted names and for the empty
 * string.
 */
using AlmeVan.Data;
using AlmeVan.Data.Models;

namespace AlmeVan.Tests.Tools;

public class AppXCatalogTests
{
    [Theory]
    [InlineData("Microsoft.BingNews", AppXRemovalStatus.Safe)]
    [InlineData("microsoft.bingnews", AppXRemovalStatus.Safe)]
    [InlineData("Microsoft.Windows.ShellExperienceHost", AppXRemovalStatus.Protected)]
    [InlineData("Microsoft.WindowsStore", AppXRemovalStatus.Risky)]
    [InlineData("Contoso.SomeApp", AppXRemovalStatus.Unknown)]
    [InlineData("", AppXRemovalStatus.Unknown)]
    public void Lookup_rates_a_package_by_name(string name, AppXRemovalStatus expected) =>
        Assert.Equal(expected, AppXCatalog.Lookup(name));
}
