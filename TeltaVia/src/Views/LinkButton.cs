/*
 * A Button subclass that adds nothing to the base constructor.
 */
using Xamarin.Forms;

namespace TeltaVia.Views
{
    public class LinkButton : Button
    {
        public LinkButton() : base()
        {
        }
    }
}
