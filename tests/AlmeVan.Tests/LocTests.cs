using AlmeVan.Data.Localization;

namespace AlmeVan.Tests;

// The language is shared state: tests that switch it or read translated text run one at a time.
[Collection("Loc")]
public class LocTests
{
    [Fact]
    public void SwitchesLanguageAndFallsBackToEnglishThenTheKey()
    {
        var loc = Loc.Instance;
        try
        {
            loc.CurrentLanguage = "fr";
            Assert.Equal("fr", loc.CurrentLanguage);
            Assert.Equal("Accueil", loc["Nav_Home"]);
            // Only English is in the table for this key.
            Assert.Equal("Overlay", Loc.T("Nav_Overlay"));
            Assert.Equal("No_Such_Key", Loc.T("No_Such_Key"));
            Assert.Equal("Older than 7 days", Loc.T("File_MinAge_D", 7));

            // A code the table lacks leaves the language as it was.
            loc.CurrentLanguage = "xx";
            Assert.Equal("fr", loc.CurrentLanguage);

            // Each language the picker lists is one the table holds.
            foreach (var option in loc.AvailableLanguages)
            {
                loc.CurrentLanguage = option.Code;
                Assert.Equal(option.Code, loc.CurrentLanguage);
            }
        }
        finally
        {
            loc.CurrentLanguage = "en";
        }
        Assert.Equal("Home", loc["Nav_Home"]);
    }
}
