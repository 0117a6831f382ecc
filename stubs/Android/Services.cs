// Stand-ins for the services that MainActivity starts: Firebase (the device gets a random push
// token at once), App Center (only logs) and ShortcutBadger (the launcher badge, shown on the
// device screen). None of them reaches a server.
using System;
using System.IO;
using Android.Content;

namespace Firebase
{
    public class FirebaseApp
    {
        public static FirebaseApp InitializeApp(Context context)
        {
            return new FirebaseApp();
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>
        /// A random token, made on the device's first start and kept in its home folder.
        /// </summary>
        public string Token { get; } = TokenDoAparelho();

        static string TokenDoAparelho()
        {
            var arquivo = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify), ".firebase-token");
            if (!File.Exists(arquivo))
                File.WriteAllText(arquivo, Guid.NewGuid().ToString("N"));
            return File.ReadAllText(arquivo);
        }
    }
}

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.Error.WriteLine("I/AppCenter: start " + string.Join(", ", Array.ConvertAll(services, s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}

namespace ME.Leolin.Shortcutbadger
{
    public static class ShortcutBadger
    {
        public static bool ApplyCount(Context context, int badgeCount)
        {
            StandIn.Phone.Badge = badgeCount;
            return true;
        }
    }
}
