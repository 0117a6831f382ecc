/*
 * Button with an extra bindable int Tag, which defaults to 0 and binds two-way by default, so each
 * button can carry a number.
 */
using Xamarin.Forms;

namespace Brivevio.Gestor.PCL
{
    public class myButton : Button
    {

        public static readonly BindableProperty TagProperty = BindableProperty.Create("Tag", typeof(int), typeof(myButton), default(int), BindingMode.TwoWay, null);

        public int Tag
        {
            set { SetValue(TagProperty, value); }
            get { return (int)GetValue(TagProperty); }
        }
    }
}
