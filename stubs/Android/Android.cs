// Stand-in for the parts of Mono.Android (Xamarin.Android) that MainActivity calls. No Android
// runtime runs here: StandIn.Phone drives the activity's lifecycle as Android would.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public static class Application
    {
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }

        /// <summary>
        /// A skipped base call goes unnoticed here, unlike Android, which throws
        /// SuperNotCalledException.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        internal void Create() { OnCreate(null); OnStart(); OnPostCreate(null); OnResume(); }
        /// <summary>
        /// Only OnStop runs here; Android calls OnPause first.
        /// </summary>
        internal void Stop() { OnStop(); }
        internal void Restart() { OnRestart(); OnStart(); OnResume(); }
        internal void Destroy() { OnDestroy(); }
    }
}

namespace Android.Content
{
    public class Context
    {
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        /// <summary>
        /// Null when the activity was started without data, as from the launcher.
        /// </summary>
        public Bundle Extras { get; set; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, string> _valores = new Dictionary<string, string>();

        public void PutString(string key, string value) { _valores[key] = value; }

        public string GetString(string key)
        {
            string valor;
            return _valores.TryGetValue(key, out valor) ? valor : null;
        }

        public ICollection<string> KeySet() { return _valores.Keys; }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Util
{
    /// <summary>
    /// Logcat: lines such as "D/MainActivity: text" on standard error.
    /// </summary>
    public static class Log
    {
        public static void Debug(string tag, string format, params object[] args) { Write("D", tag, format, args); }
        public static void Verbose(string tag, string format, params object[] args) { Write("V", tag, format, args); }

        static void Write(string nivel, string tag, string format, object[] args)
        {
            Console.Error.WriteLine(nivel + "/" + tag + ": " + string.Format(format, args));
        }
    }
}

namespace Java.Lang
{
    public class IllegalStateException : System.Exception
    {
    }
}
