using Brivevio.Gestor.PCL.Interfaces;
using ME.Leolin.Shortcutbadger;

[assembly: Xamarin.Forms.Dependency(typeof(Gestor.Droid.Badge))]
namespace Gestor.Droid
{
    /// <summary>
    /// Shows a count on the launcher icon through ShortcutBadger.
    /// </summary>
    public class Badge : IBadge
    {
        public void AtualizaBadge(int quantidade)
        {
            ShortcutBadger.ApplyCount(Android.App.Application.Context, quantidade);
        }
    }
}
