// Stands in for Android.Widget.RadioGroup (Mono.Android): at most one of its radio buttons is checked.
using Android.Content;

namespace Android.Widget
{
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
        }
    }
}
