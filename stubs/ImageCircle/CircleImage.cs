// Stand-in for Xam.Plugins.Forms.ImageCircle (not served): the round crop is its renderer's work,
// so here it is a plain Image.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
    }
}
