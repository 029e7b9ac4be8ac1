using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using QuateVio.Resources.Languages;

namespace QuateVio
{
    public partial class MainPage : ContentPage
    {
		public LocalizationResourceManager LocalizationResourceManager => LocalizationResourceManager.Instance;

		/// <summary>
		/// The timer moves the logo carousel one step every seven seconds and runs only while the
		/// page is visible.
		/// </summary>
		private readonly IDispatcherTimer Timer = Application.Current.Dispatcher.CreateTimer();
        private double vol, startScale = 1, currentScale = 1;
        private bool TappedOrClicked;
        private string MediaPlayerSource = "";
        private readonly string QuateVioLiveStreamSourceLink = "https://live.tvchannel.example/live-now";

        private readonly DeviceOrientationService DOS;

        public MainPage()
        {
			InitializeComponent();
			BindingContext = this;

            Timer.Interval = TimeSpan.FromSeconds(7);
            Timer.Tick += OnTimerTick;

            DOS = new DeviceOrientationService(); // setting orientation of the device
            DeviceDisplay.Current.MainDisplayInfoChanged += Current_MainDisplayInfoChanged; // When the orientation is changed
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged; // if the connectivity is changed
            // Loading this page is what reveals the stream address through WvPlayer_Navigated.
            wvPlayer.Source = QuateVioLiveStreamSourceLink;
            ScreenOrientation(); // getting the screen orientation
            // The saved volume defaults to full on first run; the slider's ValueChanged then
            // applies it to the player.
            VolumeSlider.Value = Preferences.Get("Volume", 1.0); // setting volume value
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            if (CVLogos.ItemsSource != null)
            {
                int numberOfItems = CVLogos.ItemsSource.Cast<object>().Count();

                if (numberOfItems > 0)
                {
                    // Wraps to the first logo after the last, e.g. with 4 items position 3 goes to
                    // 0.
                    int nextPosition = (CVLogos.Position + 1) % numberOfItems;
                    CVLogos.ScrollTo(nextPosition, animate: true);
                }
            }
        }

        private void WvPlayer_Navigated(object sender, WebNavigatedEventArgs e)
        {
            
            var url = e.Url;

            // Any navigation other than about:blank or the start page is treated as the stream
            // address; the page itself is only a way to discover it, and the address is kept for
            // MediaElementPlay, which is started here only if it already ran without one.
            if (url != null && !(url is "about:blank" || url == QuateVioLiveStreamSourceLink)) // Checks if the URL is different from "about:blank" or the QuateVio live stream source link, indicating an attempt to stream a video
            {
                MediaPlayerSource = url; // Set the media player's source to the URL of the video to be played
                // Clearing the source stops the web view from loading the stream itself, so only
                // the media element plays it.
                wvPlayer.Source = null; // Clear the WebView source to prevent it from navigating to the video URL
                // An address that arrives after the progress bar has finished, e.g. on a slow
                // network, starts the player that was given an empty one.
                if (!progressBar.IsVisible && mediaElement.CurrentState is MediaElementState.None or MediaElementState.Failed)
                {
                    MediaElementPlay();
                }
            }
        }

        private void Current_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            ScreenOrientation();
        }

        //Screen orientation 
        private void ScreenOrientation()
        {
            switch (DOS.GetDeviceOrientation())
            {
                case DisplayOrientation.Portrait:
                    brdrTitleBar.IsVisible = true;
                    GrdPage.RowDefinitions[0].Height = new GridLength(0.12, GridUnitType.Star);
                    GrdPage.RowDefinitions[1].Height = GridLength.Star;
                    GrdMediaPlayer.Padding = new Thickness(0);
                    mediaElement.Aspect = Aspect.AspectFit;
                    BtnMaxMin.IsVisible = false;
                    LogosStack.IsVisible = true;
                    GrdPromo.IsVisible = true; 
                    GrdContent.RowDefinitions[0].Height = GridLength.Star;
                    GrdContent.RowDefinitions[1].Height = GridLength.Star;
                    GrdContent.RowDefinitions[2].Height = GridLength.Star;                   
                    break;
                case DisplayOrientation.Landscape:
                    brdrTitleBar.IsVisible = false;
                    GrdPage.RowDefinitions[0].Height = GridLength.Auto;
                    GrdPage.RowDefinitions[1].Height = GridLength.Star;
                    GrdMediaPlayer.Padding = new Thickness(0);
                    mediaElement.Aspect = Aspect.AspectFit;
                    BtnMaxMin.IsVisible = true;
                    LogosStack.IsVisible = false;
                    GrdPromo.IsVisible = false;
                    // Landscape always starts in fit mode, so the button starts at maximize.
                    BtnMaxMin.Source = "maximize.png";
                    GrdContent.RowDefinitions[0].Height = GridLength.Auto;
                    GrdContent.RowDefinitions[1].Height = GridLength.Star;
                    GrdContent.RowDefinitions[2].Height = GridLength.Auto;
                    break;
            }
        }

        private void BtnRotate_Clicked(object sender, EventArgs e)
        {
			TappedOrClicked = true;
			switch (DOS.GetDeviceOrientation())
            {
                
                case DisplayOrientation.Landscape:
                    DOS.SetDeviceOrientation(DisplayOrientation.Portrait);
                    break;
                case DisplayOrientation.Portrait:
                    DOS.SetDeviceOrientation(DisplayOrientation.Landscape);
                    break;
            }
        }

        private void BtnMaxMin_Clicked(object sender, EventArgs e)
        {
			TappedOrClicked = true;
			// Fit and fill are toggled only in landscape; in portrait the button is hidden.
			if (DeviceDisplay.Current.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                if (mediaElement.Aspect == Aspect.AspectFit)
                {
                    mediaElement.Aspect = Aspect.Fill;
                    BtnMaxMin.Source = "minimize.png"; 
                }
                else if (mediaElement.Aspect == Aspect.Fill)
                {
                    mediaElement.Aspect = Aspect.AspectFit;
                    BtnMaxMin.Source = "maximize.png";
                }
            }
		}

        private void PinchGestureRecognizer_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                // Store the current scale
                startScale = Content.Scale;
            }
            if (e.Status == GestureStatus.Running)
            {
                // Calculate the new scale
                currentScale += (e.Scale - 1) * startScale;
                // Zooming out never drops below 1, so a pinch-in only returns to fit mode rather
                // than shrinking further.
                currentScale = Math.Max(1, currentScale);
            }
            if (e.Status == GestureStatus.Completed)
            {
                if (DeviceDisplay.Current.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    // The pinch result only switches between fit and fill; the page content itself
                    // is never scaled.
                    if (currentScale <= Content.Scale)
                    {
                        mediaElement.Aspect = Aspect.AspectFit;
                        BtnMaxMin.Source = "maximize.png";
                    }
                    else if (currentScale > Content.Scale)
                    {
                        mediaElement.Aspect = Aspect.Fill;
                        BtnMaxMin.Source = "minimize.png";
                    }
                }                
                // Reset after every pinch, so a pinch made in portrait does not carry over into
                // the next landscape pinch.
                currentScale = 1;
            }
        }

        private async void MediaElement_StateChanged(System.Object sender, CommunityToolkit.Maui.Core.Primitives.MediaStateChangedEventArgs e)
        {
            // Buffering is skipped so the play/pause icon does not flicker between play and pause
            // while the stream stalls.
            if (mediaElement.CurrentState is MediaElementState.Opening or MediaElementState.Playing)
            {
                BtnPlayPause.Source = "pause.png";
                BtnPlayPause.ClassId = "pause";
            }
            else if(mediaElement.CurrentState is not MediaElementState.Buffering)
            {
                BtnPlayPause.Source = "play.png";
                BtnPlayPause.ClassId = "play";
            }

            // Every state change is shown to the user as a toast.
            await Toast.Make("Media is: " + mediaElement.CurrentState.ToString(), ToastDuration.Long, 20).Show();
            MediaButtonsGridVisiblity();
        }

        // when the connectivity is changed
        private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Any state other than Internet, including constrained or local-only access, counts as
            // lost.
            if(e.NetworkAccess is not NetworkAccess.Internet) // if not connected to the internet
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Toast.Make(AppResources.InternetConnectionLost, ToastDuration.Long, 20).Show(); // then show a toast message
                });
            }
            else if(e.NetworkAccess is NetworkAccess.Internet) // else if connected to the internet
            {
                // One toast per connection profile, e.g. WiFi and Cellular give two; each is
                // followed by a three-second pause so they do not overlap.
                foreach (var profile in e.ConnectionProfiles)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Toast.Make(profile.ToString() + " connection", ToastDuration.Long, 20).Show();
                        await Task.Delay(TimeSpan.FromSeconds(3));
                    });
                }

                // Only a player that never started or failed is restarted; a paused or stopped one
                // is left alone.
                if (mediaElement.CurrentState is MediaElementState.None or MediaElementState.Failed) // if the player state is none (stoped) or failed (due to lack of conection)
                {
                    MediaElementPlay(); // then start the player
                }
            }
        }

        private async Task MediaElementPlay() // if not exit mediaplayer streaming URL
        {
			// Clearing the source first makes a retry after None or Failed start from a fresh
			// source instead of the one that failed.
			mediaElement.Source = null; // null streaming URL 
			MediaButtons.IsVisible = false;
            progressBar.Progress = 0;
			progressBar.IsVisible = true;
			// The three-second progress animation runs before the source is set, which gives the
			// web view time to report the stream address to MediaPlayerSource; if it has not
			// arrived yet, the player is given an empty address and WvPlayer_Navigated starts it
			// again once the address arrives.
			await progressBar.ProgressTo(1f, 3000, Easing.Linear);

			try 
            {
                if (Connectivity.Current.NetworkAccess is NetworkAccess.Internet)
                {
					mediaElement.Source = MediaSource.FromUri(MediaPlayerSource); // streaming player link
					mediaElement.Play(); // playing the streaming media
					mediaElement.Volume = VolumeSlider.Value; // setting volume
                }
                else
                {
                    // The snackbar action brings the media buttons back, since they were hidden
                    // above while waiting; it is anchored to the progress bar.
                    var snackbar = Snackbar.Make(AppResources.DeviceNotConnected, () => MediaButtons.IsVisible = true, AppResources.OK, TimeSpan.FromSeconds(7), new SnackbarOptions
                    {
                        TextColor = Colors.Black,
                        BackgroundColor = Colors.Goldenrod,
                        CornerRadius = 50,
                        Font = Font.SystemFontOfSize(15),
                        ActionButtonFont = Font.SystemFontOfSize(20),
                        ActionButtonTextColor = Colors.Black,
                        CharacterSpacing = 0
                    }, progressBar);

                    await snackbar.Show();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Info", ex.Message, AppResources.OK);
            }
            progressBar.IsVisible = false;
		}

        private void GrdMediaPlayer_TapGestureRecognizer_SingleTapped(object sender, TappedEventArgs e)
        {
			if(MediaButtons.IsVisible)
            {
				MediaButtons.IsVisible = false;
			}
			else if (!progressBar.IsVisible)
			{
				TappedOrClicked = true;
				MediaButtons.IsVisible = true;
				MediaButtonsGridVisiblity();
			}
		}

		/// <summary>
		/// Keeps the buttons shown while any tap or click keeps arriving: every three seconds it
		/// checks TappedOrClicked, clears it and waits again, and hides the buttons only after a
		/// quiet period during playback. When not playing, the buttons always stay visible.
		/// </summary>
		private async Task MediaButtonsGridVisiblity() // Media buttons visible 3 seconds
		{
			if(mediaElement.CurrentState is MediaElementState.Playing)
			{
				await Task.Delay(TimeSpan.FromSeconds(3));

				if (TappedOrClicked)
				{
					TappedOrClicked = false;
                    MediaButtonsGridVisiblity();
                }
                else
                {
                    // A ClassId of pause means the player is running, so the buttons fade out;
                    // otherwise they stay so the user can press play.
                    if(BtnPlayPause.ClassId == "pause")
                    {
                        MediaButtons.IsVisible = false;
					}
                    else
                    {
                        MediaButtons.IsVisible = true;
                    }
				}
			}
            else
            {
                MediaButtons.IsVisible = true;
			}
		}

        private void BtnPlayPause_Clicked(object sender, EventArgs e)
        {
			TappedOrClicked = true;
			if (mediaElement.CurrentState is MediaElementState.Playing)
            {
                mediaElement.Pause();
            }
            else if(mediaElement.CurrentState is MediaElementState.Paused or MediaElementState.Stopped)
            {
                mediaElement.Play();
            }
            else if(mediaElement.CurrentState is MediaElementState.None or MediaElementState.Failed)
            {
                MediaElementPlay();
            }
        }
        private void BtnVolume_Clicked(object sender, EventArgs e)
        {
			TappedOrClicked = true;
			mediaElement.ShouldMute = !mediaElement.ShouldMute;

            if (mediaElement.ShouldMute) // Muted
            {
                // The current level is remembered so unmuting restores it; setting the slider to 0
                // then fires ValueChanged, which sets the mute flag and icon.
                vol = VolumeSlider.Value; // Storing the volume
                VolumeSlider.Value = 0; // Slider value 0 
            }
            else
            {                
                // Restoring the slider raises ValueChanged, which clears the mute flag again.
                VolumeSlider.Value = vol;
            }
        }  

        private void VolumeSlider_ValueChanged(object sender, ValueChangedEventArgs e) // Volume Slider actions
        {
            var value = e.NewValue;
			TappedOrClicked = true;
			if (value != 0)
            {
                mediaElement.ShouldMute = false;
                BtnVolume.Source = "unmuted.png";
            }
            else
            {
                mediaElement.ShouldMute = true;
                BtnVolume.Source = "muted.png";
            }
            mediaElement.Volume = value; // Changing the volume
            // The "#" format gives an empty label at 0, and e.g. 0.456 shows as 46.
            lblVolume.Text = (value * 100).ToString("#"); // Volume text rounded to integer

            // A stored 0 would start the next session muted with nothing to unmute back to, so 0
            // is saved as 0.05.
            if (value == 0) // Volume must not be stored in 0 
            {
                value += .05;
            }
            Preferences.Set("Volume", value); // Storing the volume
        }
        private void VolumeSlider_DragCompleted(object sender, EventArgs e)
        {
            // Dragging to 0 leaves nothing worth restoring, so unmuting afterwards goes to 0.05
            // instead of staying silent.
            if (VolumeSlider.Value == 0) // If volume storing 0 when user drag the slide then store the volume to 0.05
            {
                vol = .05;
            }
        }

        /////////////////////////////////////// Other functions
       
        private void BtnSocialMidia_Clicked(object sender, EventArgs e) // Opening Selected Social Media
        {
            // ClassId holds the link each social button opens.
            var link = ((ImageButton)sender).ClassId;
            OpenWebLink(link);
        }

        private void BtnShare_Clicked(object sender, EventArgs e) // Sharing the URL
        {
            ShareUri(BtnShare.ClassId);
        }

        private static async Task ShareUri(string uri)
        {
            await Share.Default.RequestAsync(new ShareTextRequest
            {
                Uri = uri,
                Title = "Share Web Link"
            });
        }

        private void BtnSupport_Clicked(object sender, EventArgs e) // Button Visit for Support
        {
            OpenWebLink(((Button)sender).ClassId);
        }

        private void BtnSettings_Clicked(object sender, EventArgs e) 
        {
            if (Shell.Current.FlyoutIsPresented)
            {
                Shell.Current.FlyoutIsPresented = false;
            }
            else
            {                    
                Shell.Current.FlyoutIsPresented = true;
            }
        }

        private void BtnSupport_Pressed(object sender, EventArgs e) // Button color change when pressed
        {
            ((Button)sender).BackgroundColor = Colors.Gold;
        }

        private async void BtnSupport_Released(object sender, EventArgs e) // Button color change when relased
        {
            // The short delay keeps the pressed color visible briefly after a quick tap.
            await Task.Delay(50); //Color changed then released should be 0.05 seconds
            ((Button)sender).BackgroundColor = Colors.Transparent;
        }

        private void ImageButton_Pressed(object sender, EventArgs e)
        {
            // The settings button uses a black pressed color; all other image buttons use gold.
            if(sender == BtnSettings)
            {
                ((ImageButton)sender).BackgroundColor = Colors.Black;
            }
            else
            {
                ((ImageButton)sender).BackgroundColor = Colors.Gold;
            }
        }

        private async void ImageButton_Realesed(object sender, EventArgs e)
        {
            await Task.Delay(50);
            ((ImageButton)sender).BackgroundColor = Colors.Transparent;
        }
        private async void OpenWebLink(string link) // Open web page with default browser
        {
            try
            {
                // A link without a scheme throws here and is shown as an error alert instead of
                // opening.
                Uri uri = new(link); // Create uri with http / https
                await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred); // Open the URL using the default web browser
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Timer.Start();
            // Playback is restarted every time the page appears, e.g. after returning from the
            // settings flyout.
            MediaElementPlay(); // When the page appears play the media link
            // Subscribed here and removed on disappearing so the exit prompt only applies while
            // this page is shown.
            Shell.Current.Navigating += Current_Navigating;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Timer.Stop();
            Shell.Current.Navigating -= Current_Navigating;
        }

        private async void Current_Navigating(object sender, ShellNavigatingEventArgs e)
        {
            if (e.CanCancel)
            {
                // Every cancellable navigation away is held back and the user is asked first; only
                // the snackbar's Yes action closes the app.
                e.Cancel();

                var snackbar = Snackbar.Make(AppResources.SureYouWantToExit, ExitApp, AppResources.Yes, TimeSpan.FromSeconds(5), new SnackbarOptions
                {
                    TextColor = Colors.Black,
                    BackgroundColor = Colors.Goldenrod,
                    CornerRadius = 50,
                    Font = Font.SystemFontOfSize(15),
                    ActionButtonFont = Font.SystemFontOfSize(25),
                    ActionButtonTextColor = Colors.Black,
                    CharacterSpacing = 0
                }, progressBar);

                await snackbar.Show();
            }
        }

        private void ContentPage_Unloaded(object sender, EventArgs e)
        {
            //to release the resources from the MediaElement.
            //So, if you are using the MediaElement on a page layout that might hide that element, you should make sure to clean up the resources properly.
            mediaElement.Handler?.DisconnectHandler();
        }

        private void ExitApp()
        {
            // Unsubscribed first so closing the window is not itself cancelled by the exit prompt.
            Shell.Current.Navigating -= Current_Navigating;
            Application.Current?.CloseWindow(Application.Current.MainPage.Window);
        }
    }
}
