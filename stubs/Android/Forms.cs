// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init
// readies the real Xamarin.Forms for the device stand-in, and FormsAppCompatActivity hands the
// activity's lifecycle to the Application. Nothing is drawn: StandIn.Screen shows pages as text.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            if (StandIn.Phone.Ui == null)
                StandIn.Phone.Ui = new StandIn.UiThread();
            Device.PlatformServices = new StandIn.PlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, StandIn.SystemResources>();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        Application _application;
        bool _iniciado;
        bool _parado;

        protected void LoadApplication(Application application)
        {
            // This stub only keeps the app for lifecycle calls, while Xamarin.Forms also builds
            // and shows its main page here.
            _application = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_iniciado)
            {
                _iniciado = true;
                _application?.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_parado)
            {
                _parado = false;
                _application?.SendResume();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            _parado = true;
            _application?.SendSleep();
        }
    }
}

namespace StandIn
{
    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new Xamarin.Forms.ResourceDictionary();
        }
    }

    /// <summary>
    /// What Xamarin.Forms asks of the platform: the UI thread, timers, sizes and the browser.
    /// </summary>
    public class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired { get { return Thread.CurrentThread != Phone.Ui.Thread; } }

        public void BeginInvokeOnMainThread(Action action) { Phone.Ui.Post(_ => action(), null); }

        public Ticker CreateTicker() { return new UiTicker(); }

        public Assembly[] GetAssemblies() { return AppDomain.CurrentDomain.GetAssemblies(); }

        public string GetHash(string input) { return GetMD5Hash(input); }

        public string GetMD5Hash(string input) { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))); }

        public double GetNamedSize(Xamarin.Forms.NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case Xamarin.Forms.NamedSize.Micro: return 10;
                case Xamarin.Forms.NamedSize.Medium: return 17;
                case Xamarin.Forms.NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Xamarin.Forms.Color GetNamedColor(string name) { return Xamarin.Forms.Color.Default; }

        public Xamarin.Forms.OSAppTheme RequestedTheme { get { return Xamarin.Forms.OSAppTheme.Light; } }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) { return new HttpClient().GetStreamAsync(uri, cancellationToken); }

        /// <summary>
        /// Throws in this stub, while Android gives the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() { throw new NotSupportedException(); }

        public void OpenUriAction(Uri uri) { Phone.OpenBrowser(uri.AbsoluteUri); }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Phone.Ui.Post(__ =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }

        public string RuntimePlatform { get { return Xamarin.Forms.Device.Android; } }

        public void QuitApplication() { }

        public Xamarin.Forms.SizeRequest GetNativeSize(Xamarin.Forms.VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Every view measures 0 by 0 in this stub, while Android measures the native view.
            return new Xamarin.Forms.SizeRequest(new Xamarin.Forms.Size(0, 0));
        }
    }

    /// <summary>
    /// Animation frames every 16 ms on the UI thread.
    /// </summary>
    class UiTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer()
        {
            _timer = new Timer(_ => Phone.Ui.Post(__ => SendSignals(), null), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
