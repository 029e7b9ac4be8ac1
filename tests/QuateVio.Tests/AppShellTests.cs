/*
 * Checks the flyout's settings on a freshly started phone: each test sends phone commands, then
 * compares the lines the phone printed, or its description of a named control, with expected text.
 * The theme, keep-screen-on and language switches are checked both for the value saved and for the
 * state after a restart, which relaunches the app with saved values kept; the contact buttons are
 * checked through the browser, mail and alert lines.
 */
namespace QuateVio.Tests;

public class AppShellTests : PhoneTest
{
    [Fact]
    public void FirstStartIsLightKeptOnAndAmharic()
    {
        // Expected texts end with a comma because the description joins properties with a comma
        // and space, so the comma pins the end of the Text value.
        Assert.Contains("Text አማርኛ,", Look("BtnSelectedLanguage"));
        Assert.Contains("Source on.png,", Look("BtnKeepScreenOn"));
        Assert.Equal("shell: flyout closed, theme Light, page #FFFFFFFF", Look("shell"));
        Assert.Contains("Text ይደግፉን,", Look("BtnSupport"));
    }

    [Fact]
    public void ThemeSwitchIsSavedAndRestored()
    {
        Run("tap BtnDarkLight");
        // The theme line comes before the saved value: dark is saved as 2, and the second tap
        // below saves light as 1.
        Assert.Equal(["theme: Dark", "saved: DarkMode = 2"], Shown()[^2..]);
        Assert.Equal("shell: flyout closed, theme Dark, page #FF1C1C1C", Look("shell"));
        Run("tap BtnDarkLight");
        Assert.Equal(["theme: Light", "saved: DarkMode = 1"], Shown()[^2..]);
        // A third tap saves 2 again; restart relaunches without clearing saved values, so the app
        // comes back dark.
        Run("tap BtnDarkLight", "restart");
        Assert.Contains("theme Dark", Look("shell"));
    }

    [Fact]
    public void KeepScreenOnSwitchIsSavedAndRestored()
    {
        Run("tap BtnKeepScreenOn");
        Assert.Equal(["screen kept on: False", "saved: KeepScreenOn = False"], Shown()[^2..]);
        Assert.Contains("Source off.png,", Look("BtnKeepScreenOn"));
        Run("restart");
        Assert.Contains("screen kept on: False", Shown());
        Assert.Contains("Source off.png,", Look("BtnKeepScreenOn"));
        Run("tap BtnKeepScreenOn");
        Assert.Contains("screen kept on: True", Shown());
        Assert.Contains("Source on.png,", Look("BtnKeepScreenOn"));
    }

    [Fact]
    public void PickedLanguageChangesBoundTextsAndIsRestored()
    {
        Run("tap BtnSelectedLanguage");
        Assert.Contains("IsVisible True", Look("LanguageList"));
        Run("tap BtnSelectedLanguage");
        Assert.Contains("IsVisible False", Look("LanguageList"));
        // The list ends on English so that the restart below checks a language other than the
        // first-start Amharic.
        foreach (var (language, aboutUs) in new[] { ("English", "About us"), ("Oromiffa", "Waa'ee keenya"), ("العربية", "من نحن"), ("አማርኛ", "ስለ እኛ"), ("English", "About us") })
        {
            Run("tap BtnSelectedLanguage", "pick LanguageList " + language);
            Assert.Contains($"saved: Language = {language}", Shown());
            Assert.Contains($"Text {language},", Look("BtnSelectedLanguage"));
            Assert.Contains("IsVisible False", Look("LanguageList"));
            Assert.Contains($"Text {aboutUs},", Look("BtnAboutUs"));
        }
        Assert.Contains("Text Support us,", Look("BtnSupport"));
        Run("restart");
        Assert.Contains("Text English,", Look("BtnSelectedLanguage"));
        Assert.Contains("Text Support us,", Look("BtnSupport"));
    }

    [Fact]
    public void ContactLinksOpenInTheBrowserAndABadLinkAlerts()
    {
        Run("tap BtnContactTelegram", "tap BtnContactWhatsApp", "wait 0.1");
        Assert.Equal(["browser: https://tvchannel.example/telegram", "browser: https://tvchannel.example/whatsapp"], Shown()[^2..]);
        // With ClassId cleared, the next tap is expected to give the empty-URI alert, so the
        // button's address comes from ClassId.
        Phone.Find("BtnContactTelegram")!.ClassId = "";
        Run("tap BtnContactTelegram", "wait 0.1");
        Assert.Equal("alert: Error: Invalid URI: The URI is empty. [OK]", Shown().Last());
    }

    [Fact]
    public void ContactByEmailComposesOrAlertsWithoutAMailApp()
    {
        Run("tap BtnContactByEmail", "wait 0.1");
        Assert.Equal("email: to info@tvchannel.example, subject \"\", body \"\"", Shown().Last());
        // nomail makes the phone's mail app unavailable, so the app alerts instead of composing.
        Run("nomail", "tap BtnContactByEmail", "wait 0.1");
        Assert.Equal("alert: Email Failure: Sending emails feature is not supported on this device [OK]", Shown().Last());
    }

    [Fact]
    public void AboutUsOpensItsLinkAndButtonsChangeColourWhilePressed()
    {
        var aboutUs = Colours("BtnAboutUs");
        var language = Colours("BtnSelectedLanguage");
        var theme = Colours("BtnDarkLight");
        // The wait gives the press colour changes time to run before the recorded colours are
        // compared.
        Run("tap BtnAboutUs", "tap BtnSelectedLanguage", "tap BtnDarkLight", "wait 0.3");
        Assert.Contains("browser: https://tvchannel.example/about", Shown());
        Assert.Equal([Clear, Gold], aboutUs);
        Assert.Equal([Gold, Clear], language);
        Assert.Equal([Gold, Clear], theme);
    }
}
