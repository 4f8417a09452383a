/*
 * Declares the Android launcher activity hosting the MAUI app; the listed configuration changes
 * are handled without recreating the activity, and relaunches reuse the top instance.
 */
using Android.App;
using Android.Content.PM;
using Microsoft.Maui;

namespace Consumer
{
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : MauiAppCompatActivity
    {
    }
}
