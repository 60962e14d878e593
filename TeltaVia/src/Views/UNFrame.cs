/*
 * Subclasses Xamarin.Forms Frame without adding any behaviour or state.
 */
using Xamarin.Forms;

namespace TeltaVia.Views
{
    public class UNFrame : Frame
    {
        public UNFrame()
        {

        }
    }
}
