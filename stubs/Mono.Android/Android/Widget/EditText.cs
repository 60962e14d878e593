// Stands in for Android.Widget.EditText (Mono.Android): an editable text view with a caret.
using Android.Content;

namespace Android.Widget
{
    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public int SelectionStart { get; private set; }

        public void SetSelection(int index)
        {
            SelectionStart = index;
        }
    }
}
