// Stand-in for Xamarin.Essentials' Android side (the served package's netstandard build throws on
// every platform call): Platform.Init and the permission results do nothing here, and the browser
// is the device stand-in's system browser.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            StandIn.Phone.OpenBrowser(uri);
            return Task.CompletedTask;
        }
    }
}
