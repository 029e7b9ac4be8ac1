// Stand-in for the CommunityToolkit.Maui and CommunityToolkit.Maui.MediaElement packages, which the
// package registry does not serve (net10.0 target only): only the members QuateVio calls. Toasts and
// snackbars show on the stand-in phone's screen; the player plays nothing, it only goes through the
// states a real one reports.
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Primitives;
using QuateVio;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;

        public static MauiAppBuilder UseMauiCommunityToolkitMediaElement(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }

    public class SnackbarOptions
    {
        public Color? TextColor { get; set; }
        public Color? BackgroundColor { get; set; }
        public CornerRadius CornerRadius { get; set; }
        public Microsoft.Maui.Font Font { get; set; }
        public Microsoft.Maui.Font ActionButtonFont { get; set; }
        public Color? ActionButtonTextColor { get; set; }
        public double CharacterSpacing { get; set; }
    }
}

namespace CommunityToolkit.Maui.Core.Primitives
{
    public enum MediaElementState { None, Opening, Buffering, Playing, Paused, Stopped, Failed }

    public class MediaStateChangedEventArgs : EventArgs
    {
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast(string text)
    {
        public static Toast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14) => new(message);

        public Task Show(CancellationToken token = default)
        {
            Phone.Show("toast: " + text);
            return Task.CompletedTask;
        }
    }

    public class Snackbar(string text, Action? action, string actionText, TimeSpan duration)
    {
        public static Snackbar Make(string message, Action? action = null, string actionButtonText = "OK", TimeSpan? duration = null, SnackbarOptions? visualOptions = null, IView? anchor = null) =>
            new(message, action, actionButtonText, duration ?? TimeSpan.FromSeconds(3));

        /// <summary>Shows it on the phone, whose action button answers until the duration ends.</summary>
        public Task Show(CancellationToken token = default)
        {
            Phone.Show($"snackbar: {text} [{actionText}]");
            Phone.Snackbar = (action, DateTime.Now + duration);
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class MediaSource
    {
        public Uri? Uri { get; private init; }

        public static MediaSource? FromUri(string uri) => Uri.TryCreate(uri, UriKind.Absolute, out var address) ? new MediaSource { Uri = address } : null;

        public override string ToString() => Uri?.OriginalString ?? "";
    }

    /// <summary>
    /// Play on a source opens it and plays while the phone is online, else fails; a null source
    /// stops it. CurrentState is set before StateChanged is raised.
    /// </summary>
    public class MediaElement : View
    {
        MediaSource? source;

        public MediaSource? Source
        {
            get => source;
            set
            {
                source = value;
                if (value is null)
                {
                    SetState(MediaElementState.None);
                }
            }
        }

        public double Volume { get; set; } = 1;

        public bool ShouldMute { get; set; }

        public Aspect Aspect { get; set; } = Aspect.AspectFit;

        public MediaElementState CurrentState { get; private set; }

        public event EventHandler<MediaStateChangedEventArgs>? StateChanged;

        public void Play()
        {
            if (source is null)
            {
                SetState(MediaElementState.None);
            }
            else if (Connectivity.Current.NetworkAccess is NetworkAccess.Internet)
            {
                SetState(MediaElementState.Opening);
                SetState(MediaElementState.Playing);
            }
            else
            {
                SetState(MediaElementState.Failed);
            }
        }

        public void Pause() => SetState(MediaElementState.Paused);

        void SetState(MediaElementState state)
        {
            if (state != CurrentState)
            {
                CurrentState = state;
                StateChanged?.Invoke(this, new MediaStateChangedEventArgs());
            }
        }
    }
}
