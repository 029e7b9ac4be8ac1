// Stand-in for the Android calls of DeviceOrientationService (net10.0 target only): the window
// manager's display reads the stand-in phone's rotation, and the activity turns the phone.
using Microsoft.Maui.Devices;

namespace Android.App
{
    public static class Application
    {
        public static Content.Context Context { get; } = new();
    }

    public class Activity
    {
        public Content.PM.ScreenOrientation RequestedOrientation
        {
            // Reports the current display orientation, whereas Android returns the last requested
            // orientation.
            get => DeviceDisplay.Current.MainDisplayInfo.Orientation == DisplayOrientation.Landscape ? Content.PM.ScreenOrientation.Landscape : Content.PM.ScreenOrientation.Portrait;
            set => QuateVio.Phone.Turn(value == Content.PM.ScreenOrientation.Landscape);
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string WindowService = "window";

        /// <summary>
        /// Other names give null here, unlike Android, which returns their system services.
        /// </summary>
        public object? GetSystemService(string name) => name == WindowService ? new Views.WindowManager() : null;
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Landscape = 0, Portrait = 1 }
}

namespace Android.Runtime
{
    public static class Extensions
    {
        public static T JavaCast<T>(this object? instance) => (T)instance!;
    }
}

namespace Android.Views
{
    public enum SurfaceOrientation { Rotation0, Rotation90, Rotation180, Rotation270 }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    class WindowManager : IWindowManager
    {
        public Display DefaultDisplay { get; } = new();
    }

    public class Display
    {
        // MAUI counts Unknown before Rotation0; Android starts at Rotation0.
        public SurfaceOrientation Rotation => (SurfaceOrientation)((int)DeviceDisplay.Current.MainDisplayInfo.Rotation - 1);
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public class ActivityStateManager
    {
        readonly Android.App.Activity activity = new();

        public static ActivityStateManager Default { get; } = new();

        public Android.App.Activity? GetCurrentActivity() => activity;
    }
}
