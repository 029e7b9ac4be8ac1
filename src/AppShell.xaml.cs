/*
 * Applies and saves the app's shell-level settings (theme, keep-screen-on and display language)
 * and opens the contact and about links. On load, GetPreferences reads each stored value from
 * Preferences and applies it. The click handlers write their changes back, so the choices survive
 * restarts. Language changes go through ChangeLanguage, which maps a display name to a culture
 * code and passes it to the shared LocalizationResourceManager singleton. Link and email buttons
 * keep their targets in the control's ClassId, and failures are reported in an alert.
 */
using System.Globalization;


namespace QuateVio
{

    public partial class AppShell : Shell
    {
        
        /// <summary>
        /// Exposes the singleton so XAML bound to this shell can reach the localized strings.
        /// </summary>
        public LocalizationResourceManager LocalizationResourceManager => LocalizationResourceManager.Instance;
        public AppShell()
        {
            InitializeComponent();
            // The shell is its own binding context, which is how XAML reaches the
            // LocalizationResourceManager property above.
            this.BindingContext = this;

            // Stored settings are applied once the shell has loaded, not during construction.
            this.Loaded += AppShell_Loaded;


        }

        private void AppShell_Loaded(object sender, EventArgs e)
        {
            GetPreferences();

        }


        public void GetPreferences()
        {
            // A first launch starts in Light; the stored int must stay in step with the AppTheme
            // enum numbering.
            int Theme = Preferences.Get("DarkMode", (int)AppTheme.Light);
            Application.Current.UserAppTheme = (AppTheme)Theme;

            // Defaults to true, so the screen stays awake until the user turns this off.
            bool KeepScreenOn = Preferences.Get("KeepScreenOn", true);
            DeviceDisplay.Current.KeepScreenOn = KeepScreenOn;
            ToggleBtnKeepScreenOn(KeepScreenOn);

            // The default must be one of the display names ChangeLanguage recognizes, or no
            // culture is set on first launch.
            string Language = Preferences.Get("Language", "አማርኛ");
            ChangeLanguage(Language);



        }




        private void BtnDarkLight_Clicked(object sender, EventArgs e)
        {

            // Unspecified (following the system) is treated like Light, so the first tap always
            // gives Dark, and Dark flips back to Light.
            if(Application.Current.UserAppTheme == AppTheme.Light || Application.Current.UserAppTheme == AppTheme.Unspecified)
            {
                Application.Current.UserAppTheme = AppTheme.Dark;
            }
            else
            {
                if (Application.Current.UserAppTheme == AppTheme.Dark)
                {
                    Application.Current.UserAppTheme = AppTheme.Light;
                }
            }


            // Saved as the enum's int so that GetPreferences can cast it back.
            Preferences.Set("DarkMode", (int)Application.Current.UserAppTheme);



        }

        private void BtnSelectedLanguage_Clicked(object sender, EventArgs e)
        {
            LanguageList.IsVisible = !LanguageList.IsVisible;
        }

        private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only when the first current selection is the same object as the list's
            // SelectedItem, whose string form is the display name.
            if (e.CurrentSelection[0] == LanguageList.SelectedItem)
            {
                ChangeLanguage(LanguageList.SelectedItem.ToString());
                LanguageList.IsVisible = false;
            }
        }
        public void ChangeLanguage(string SwitchToLanguage = null)
        {
            string lang = null;
            // The label changes even for an unrecognized name; lang then stays null, and the
            // culture and the stored preference are left as they were.
            BtnSelectedLanguage.Text = SwitchToLanguage;

            if (SwitchToLanguage == "አማርኛ")
            {
                    lang = "am";
            }
            else if (SwitchToLanguage == "English")
            {
                lang = "en";
            }
            else if (SwitchToLanguage == "Oromiffa")
            {
                lang = "om";
            }
            else if (SwitchToLanguage == "العربية")
            {
                lang = "ar";
            }
            if(lang != null)
            {
                // The true argument lets the user's overrides of the culture's settings apply.
                var culture = new CultureInfo(lang,true);

                LocalizationResourceManager.Instance.SetCulture(culture);

                // Stores the display name rather than the culture code, because GetPreferences
                // feeds it back through this method.
                Preferences.Set("Language", SwitchToLanguage);

            }


        }


        private void BtnSelectedLanguage_Pressed(object sender, EventArgs e)
        {
            ((Button)sender).BackgroundColor = Colors.Gold;

        }
        private async void BtnSelectedLanguage_Released(object sender, EventArgs e)
        {
            // The 50 ms delay keeps the gold highlight visible briefly after release.
            await Task.Delay(50);

            ((Button)sender).BackgroundColor = Colors.Transparent;

        }

        private void Button_Pressed(object sender, EventArgs e)
        {
            ((ImageButton)sender).BackgroundColor = Colors.Gold;

        }
        private async void Button_Realesed(object sender, EventArgs e)
        {
            await Task.Delay(50);

            ((ImageButton)sender).BackgroundColor = Colors.Transparent;

        }



        private void BtnContactUs_Clicked(object sender, EventArgs e)
        {
            // The target URL comes from the button's ClassId.
            string link = ((ImageButton)sender).ClassId;
            OpenWebLink(link);
        }

        public async void OpenWebLink(string link)
        {
            try
            {
                // A malformed link throws here, and its message is shown in the alert instead of
                // escaping this async void method.
                Uri uri = new Uri(link);

                await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private void BtnContactByEmail_Clicked(object sender, EventArgs e)
        {
            var emailSubject = string.Empty;
            var emailBody = string.Empty;
            var emailTo = BtnContactByEmail.ClassId;

            // The subject and body are empty, so the draft opens with only the recipient filled in.
            SendEmail(emailSubject, emailBody, emailTo);
        }

        private async void SendEmail(string emailSubject, string emailBody, string emailTo)
        {
            try
            {
                // Devices without compose support get an alert instead of a draft.
                if (Email.Default.IsComposeSupported)
                {

                    string[] recipients = new[] { emailTo };

                    await Email.Default.ComposeAsync(emailSubject, emailBody, recipients);
                }
                else
                {
                    await Shell.Current.DisplayAlert("Email Failure", "Sending emails feature is not supported on this device", "OK");
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private void BtnAboutUs_Clicked(object sender, EventArgs e)
        {
            string link = BtnAboutUs.ClassId;
            OpenWebLink(link);
        }
        /// <summary>
        /// Reverses the other buttons' feedback: transparent while pressed, and gold 50 ms after
        /// release.
        /// </summary>
        private void BtnAboutUs_Pressed(object sender, EventArgs e)
        {
            ((Button)sender).BackgroundColor = Colors.Transparent;
        }
        private async void BtnAboutUs_Released(object sender, EventArgs e)
        {
            await Task.Delay(50);

            ((Button)sender).BackgroundColor = Colors.Gold;
        }


        private void BtnKeepScreenOn_Clicked(object sender, EventArgs e)
        {
            var KeepScreenOn = DeviceDisplay.Current.KeepScreenOn;
            // The new state comes from the live display setting, not from Preferences.
            KeepScreenOn = !KeepScreenOn;

            DeviceDisplay.Current.KeepScreenOn = KeepScreenOn;

            Preferences.Set("KeepScreenOn", KeepScreenOn);

            ToggleBtnKeepScreenOn(KeepScreenOn);
        }

        /// <summary>
        /// Chooses the icon from the state; called at startup and after each toggle.
        /// </summary>
        public void ToggleBtnKeepScreenOn(bool KeepScreenOn)
        {
            if (KeepScreenOn)
            {
                BtnKeepScreenOn.Source = "on.png";

            }


            else
            {
                BtnKeepScreenOn.Source = "off.png";

            }

        }
    }
}
