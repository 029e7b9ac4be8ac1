/*
 * Builds the MAUI app from the App class and registers the Community Toolkit and its media element
 * player.
 */
using CommunityToolkit.Maui;

namespace QuateVio
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .UseMauiCommunityToolkit()
                .UseMauiCommunityToolkitMediaElement();

            return builder.Build();
        }
    }
}
