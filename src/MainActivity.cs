/*
 * Declares the Android launcher activity that hosts the MAUI app, locked to portrait and opened
 * with the splash theme.
 */
using Android.App;
using Android.Content.PM;

namespace ZennoRa;

/// <summary>
/// Listing these configuration changes makes Android pass them to the running activity instead of
/// recreating it.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme",
    MainLauncher = true,
    ScreenOrientation = ScreenOrientation.Portrait,
    ConfigurationChanges = ConfigChanges.ScreenSize 
                           | ConfigChanges.Orientation
                           | ConfigChanges.UiMode
                           | ConfigChanges.ScreenLayout 
                           | ConfigChanges.SmallestScreenSize 
                           | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
}
