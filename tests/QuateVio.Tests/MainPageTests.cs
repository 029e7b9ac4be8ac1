/*
 * Drives the main page on the phone. A stream address reaching the web view starts the player once
 * the progress bar has run; the tests then follow the player's states, the media buttons hiding
 * and returning, volume and mute, network toasts, the portrait and landscape layouts, fit and
 * fill, the logos carousel, the link and share buttons and the back-button exit. Each test waits
 * long enough for the app's timed steps to finish before it reads the phone's lines or a control's
 * description.
 */
namespace QuateVio.Tests;

public class MainPageTests : PhoneTest
{
    /// <summary>
    /// The address the web view is made to reach; the player's Source later reads the same text.
    /// </summary>
    const string Stream = "https://cdn.tvchannel.example/live/index.m3u8";

    static void Playing() => Run("web " + Stream, "wait 3.5");

    /// <summary>After the start the progress bar runs, then the idle player's buttons come back at a tap.</summary>
    static void Idle() => Run("wait 3.5", "tap GrdMediaPlayer");

    [Fact]
    public void StreamAddressFromTheWebViewPlaysAfterTheProgressBar()
    {
        Run("web " + Stream);
        // Right after the address arrives the web view's Source is null, which the phone prints as
        // none, and the progress bar shows.
        Assert.Contains("Source none,", Look("wvPlayer"));
        Assert.Contains("IsVisible True", Look("progressBar"));
        Run("wait 3.5");
        // Opening comes before Playing because the player reports both, in that order, when Play
        // is called online.
        Assert.Equal(["toast: Media is: Opening", "toast: Media is: Playing"], Shown()[^2..]);
        Assert.Contains($"Source {Stream}, IsVisible True, Aspect AspectFit, CurrentState Playing, Volume 1,", Look("mediaElement"));
        Assert.Contains("Source pause.png,", Look("BtnPlayPause"));
    }

    [Fact]
    public void StreamAddressArrivingAfterTheProgressBarStillPlays()
    {
        // The address comes only after the start's progress bar has run, and a new bar still runs
        // before playing.
        Run("wait 3.5", "web " + Stream);
        Assert.Contains("IsVisible True", Look("progressBar"));
        Run("wait 3.5");
        Assert.Contains($"Source {Stream}, IsVisible True, Aspect AspectFit, CurrentState Playing,", Look("mediaElement"));
    }

    [Fact]
    public void OfflineStartShowsTheNotConnectedSnackbarWhoseActionBringsTheButtonsBack()
    {
        Run("offline", "web " + Stream, "wait 3.5");
        Assert.Equal("snackbar: መሣሪያዎ ከኢንተርኔት ጋር አልተገናኘም [እሺ]", Shown().Last());
        // The player stays at None and the media buttons stay hidden until the snackbar's action
        // runs.
        Assert.Contains("CurrentState None,", Look("mediaElement"));
        Assert.Contains("IsVisible False", Look("MediaButtons"));
        Run("action");
        Assert.Contains("IsVisible True", Look("MediaButtons"));
    }

    [Fact]
    public void PlayPauseTogglesAndRestartsAnIdlePlayerThroughTheProgressBar()
    {
        Idle();
        // Tapping play on the idle player runs the progress bar again before it plays.
        Run("web " + Stream, "tap BtnPlayPause");
        Assert.Contains("IsVisible True", Look("progressBar"));
        Run("wait 3.5");
        Assert.Contains("CurrentState Playing,", Look("mediaElement"));
        Run("tap BtnPlayPause");
        Assert.Contains("CurrentState Paused,", Look("mediaElement"));
        Assert.Contains("Source play.png,", Look("BtnPlayPause"));
        Run("tap BtnPlayPause");
        Assert.Contains("CurrentState Playing,", Look("mediaElement"));
        Assert.Contains("Source pause.png,", Look("BtnPlayPause"));
    }

    [Fact]
    public void VolumeSliderAndMuteSetTheLabelThePlayerAndTheSavedVolume()
    {
        Idle();
        Run("slide VolumeSlider 0.4");
        Assert.Equal("saved: Volume = 0.4", Shown().Last());
        // The label shows the slider value as a percent: 0.4 gives 40.
        Assert.Contains("Text 40,", Look("lblVolume"));
        Assert.Contains("Source unmuted.png,", Look("BtnVolume"));
        Assert.Contains("Volume 0.4, ShouldMute False", Look("mediaElement"));
        Run("tap BtnVolume");
        // Muting saves 0.05, drops the slider to 0 and empties the label; unmuting returns the
        // slider to 0.4.
        Assert.Equal("saved: Volume = 0.05", Shown().Last());
        Assert.Contains("Source muted.png,", Look("BtnVolume"));
        Assert.Contains("Value 0", Look("VolumeSlider"));
        Assert.Contains("Text ,", Look("lblVolume"));
        Run("tap BtnVolume");
        Assert.Contains("Value 0.4", Look("VolumeSlider"));
        Run("restart");
        Idle();
        Assert.Contains("Value 0.4", Look("VolumeSlider"));
        // From a slider at 0, tapping the volume button sets 0.05 rather than restoring 0.
        Run("slide VolumeSlider 0", "tap BtnVolume");
        Assert.Contains("Value 0.05", Look("VolumeSlider"));
    }

    [Fact]
    public void ButtonsHideAfterAQuietSpellWhilePlayingOnly()
    {
        Playing();
        Assert.Contains("IsVisible True", Look("MediaButtons"));
        // While playing, 6.5 quiet seconds hide the buttons; taps toggle them, and once paused
        // they stay up past the same wait.
        Run("wait 6.5");
        Assert.Contains("IsVisible False", Look("MediaButtons"));
        Run("tap GrdMediaPlayer");
        Assert.Contains("IsVisible True", Look("MediaButtons"));
        Run("tap GrdMediaPlayer");
        Assert.Contains("IsVisible False", Look("MediaButtons"));
        Run("tap GrdMediaPlayer", "tap BtnPlayPause", "wait 6.5");
        Assert.Contains("IsVisible True", Look("MediaButtons"));
    }

    [Fact]
    public void NetworkToastsRestartAnIdlePlayerButNotAPausedOne()
    {
        Run("offline");
        Assert.Equal("toast: የኢንተርኔት ግንኙነት ተቋርጧል", Shown().Last());
        Run("web " + Stream, "wait 3.5", "online");
        // The online toast names the WiFi profile the phone reports; the seven-second wait lets
        // the idle player restart and play.
        Assert.Equal("toast: WiFi connection", Shown().Last());
        Run("wait 7");
        Assert.Contains("CurrentState Playing,", Look("mediaElement"));
        // Pausing first keeps the player paused through an offline and online switch.
        Run("tap BtnPlayPause", "offline", "online", "wait 3.5");
        Assert.Contains("CurrentState Paused,", Look("mediaElement"));
    }

    [Fact]
    public void TurningThePhoneSetsTheLayout()
    {
        Run("rotate");
        Assert.Contains("IsVisible False", Look("brdrTitleBar"));
        Assert.Contains("IsVisible False", Look("LogosStack"));
        Assert.Contains("IsVisible False", Look("GrdPromo"));
        Assert.Contains("Source maximize.png, IsVisible True", Look("BtnMaxMin"));
        // Landscape rows: the page becomes Auto and 1*, the content Auto, 1* and Auto; portrait
        // brings back 0.12* 1* and three equal rows.
        Assert.Contains("RowDefinitions Auto 1*", Look("GrdPage"));
        Assert.Contains("RowDefinitions Auto 1* Auto", Look("GrdContent"));
        Run("rotate");
        Assert.Contains("IsVisible True", Look("brdrTitleBar"));
        Assert.Contains("IsVisible False", Look("BtnMaxMin"));
        Assert.Contains("RowDefinitions 0.12* 1*", Look("GrdPage"));
        Assert.Contains("RowDefinitions 1* 1* 1*", Look("GrdContent"));
    }

    [Fact]
    public void RotateButtonTurnsTheDisplay()
    {
        Idle();
        // The button sets the activity's requested orientation, which the phone answers by turning
        // and printing the display line.
        Run("tap BtnRotate");
        Assert.Contains("display: Landscape", Shown());
        Assert.Contains("IsVisible False", Look("brdrTitleBar"));
        Run("tap BtnRotate");
        Assert.Equal("display: Portrait", Shown().Last());
        Assert.Contains("IsVisible True", Look("brdrTitleBar"));
    }

    [Fact]
    public void FitAndFillToggleInLandscape()
    {
        Idle();
        Run("rotate", "tap BtnMaxMin");
        Assert.Contains("Aspect Fill,", Look("mediaElement"));
        Assert.Contains("Source minimize.png,", Look("BtnMaxMin"));
        Run("tap BtnMaxMin");
        Assert.Contains("Aspect AspectFit,", Look("mediaElement"));
        Assert.Contains("Source maximize.png,", Look("BtnMaxMin"));
    }

    [Fact]
    public void PinchFillsOrFitsInLandscapeAndAPortraitPinchDoesNotCarryOver()
    {
        // A pinch above 1 fills and below 1 fits in landscape; the portrait pinch of 1.5 is
        // dropped, so 0.8 after turning back keeps AspectFit.
        Run("rotate", "pinch 1.5");
        Assert.Contains("Aspect Fill,", Look("mediaElement"));
        Run("pinch 0.5");
        Assert.Contains("Aspect AspectFit,", Look("mediaElement"));
        Run("rotate", "pinch 1.5", "rotate", "pinch 0.8");
        Assert.Contains("Aspect AspectFit,", Look("mediaElement"));
    }

    [Fact]
    public void LogosCarouselStepsAndWraps()
    {
        ((CarouselView)Phone.Find("CVLogos")!).Position = 2;
        Run("wait 7.5");
        Assert.Contains("carousel: CVLogos at 0", Shown());
    }

    [Fact]
    public void SocialShareAndSupportLinksOpenAndButtonsChangeColourWhilePressed()
    {
        var settings = Colours("BtnSettings");
        var share = Colours("BtnShare");
        var support = Colours("BtnSupport");
        Run("tap BtnFacebook", "tap BtnYouTube", "tap BtnTelegram", "tap BtnShare", "tap BtnSupport", "tap BtnSettings", "wait 0.3");
        Assert.Equal(["browser: https://tvchannel.example/facebook", "browser: https://tvchannel.example/youtube", "browser: https://tvchannel.example/telegram",
            "share: Share Web Link: https://tvchannel.example/live", "browser: https://tvchannel.example/support"], Shown()[^5..]);
        // Settings is expected to start black rather than gold before turning clear.
        Assert.Equal([Colors.Black.ToArgbHex(true), Clear], settings);
        Assert.Equal([Gold, Clear], share);
        Assert.Equal([Gold, Clear], support);
    }

    [Fact]
    public void SettingsButtonOpensAndClosesTheFlyout()
    {
        Run("tap BtnSettings");
        Assert.Contains("flyout open", Look("shell"));
        Run("tap BtnSettings");
        Assert.Contains("flyout closed", Look("shell"));
    }

    [Fact]
    public void BackAsksBeforeLeavingAndYesClosesTheApp()
    {
        Run("back");
        // Back does not close the app at once: it shows a snackbar whose yes action triggers the
        // close.
        Assert.Equal("snackbar: ለመውጣት እርግጠኛ ነዎት? [አዎ]", Shown().Last());
        Assert.DoesNotContain("app closed", Shown());
        Run("action");
        Assert.Equal("app closed", Shown().Last());
    }
}
