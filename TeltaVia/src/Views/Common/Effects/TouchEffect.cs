/*
 * Routing effect registered under "TeltaVia.TouchEffect"; OnTouchAction raises TouchAction for
 * subscribers, passing the element and arguments through.
 */
using Xamarin.Forms;

namespace TeltaVia.Views.Common.Effects
{
    public class TouchEffect : RoutingEffect
    {
        public event TouchActionEventHandler TouchAction;

        public TouchEffect() : base("TeltaVia.TouchEffect")
        {
        }

        public bool Capture { set; get; }

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
    }
}
