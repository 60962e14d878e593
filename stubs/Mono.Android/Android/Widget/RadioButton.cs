// Stands in for Android.Widget.RadioButton (Mono.Android): a click checks it; checking one unchecks the others of its
// RadioGroup.
using Android.Content;

namespace Android.Widget
{
    public class RadioButton : Button
    {
        private bool _checked;

        public RadioButton(Context context) : base(context)
        {
        }

        public bool Checked
        {
            get => _checked;
            set
            {
                _checked = value;
                if (!value || !(Parent is RadioGroup group))
                    return;

                for (var i = 0; i < group.ChildCount; i++)
                {
                    if (group.GetChildAt(i) is RadioButton other && other != this)
                        other._checked = false;
                }
            }
        }

        /// <summary>A click checks the button (a checked one stays checked), then runs the click listeners.</summary>
        public override bool PerformClick()
        {
            Checked = true;
            return base.PerformClick();
        }
    }
}
