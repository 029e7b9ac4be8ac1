/*
 * Reads and sets the Android screen orientation using MAUI's DisplayOrientation. The getter
 * derives portrait or landscape from the default display's rotation. The setter maps the value to
 * an Android orientation and applies it to the current activity.
 */
using System.Collections.Generic;
using Android.Runtime;
using Microsoft.Maui.Devices;

namespace QuateVio
{
	public class DeviceOrientationService
	{
		/// <summary>
		/// Only Portrait and Landscape have entries, so any other value makes SetDeviceOrientation
		/// do nothing.
		/// </summary>
		readonly Dictionary<DisplayOrientation, Android.Content.PM.ScreenOrientation> _androidDisplayOrientationMap = new Dictionary<DisplayOrientation, Android.Content.PM.ScreenOrientation>
		{
			[DisplayOrientation.Portrait] = Android.Content.PM.ScreenOrientation.Portrait,
			[DisplayOrientation.Landscape] = Android.Content.PM.ScreenOrientation.Landscape
		};

		public DisplayOrientation GetDeviceOrientation()
		{
			var appContext = Android.App.Application.Context;
			var windowService = appContext.GetSystemService(Android.Content.Context.WindowService);
			var windowManager = windowService.JavaCast<Android.Views.IWindowManager>();
			var deviceOrientation = windowManager.DefaultDisplay.Rotation;

			// A quarter turn either way (90 or 270) counts as landscape; Rotation0 and Rotation180
			// fall through to Portrait.
			return (deviceOrientation == Android.Views.SurfaceOrientation.Rotation90 || deviceOrientation == Android.Views.SurfaceOrientation.Rotation270) ? DisplayOrientation.Landscape : DisplayOrientation.Portrait;
		}

		public void SetDeviceOrientation(DisplayOrientation displayOrientation)
		{
			var activity = Microsoft.Maui.ApplicationModel.ActivityStateManager.Default.GetCurrentActivity();
			// With no current activity or no mapping, the request is dropped without error.
			if (activity is not null && _androidDisplayOrientationMap.TryGetValue(displayOrientation, out var androidOrientation))
			{
				activity.RequestedOrientation = androidOrientation;
			}
		}
	}
}
