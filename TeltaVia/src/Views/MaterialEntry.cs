/*
 * Composes a grey caption label, an inner Entry, an underline BoxView and a red error label into a
 * zero-spacing StackLayout. Text binds two-way to the inner Entry, and every change to the entry's
 * text reruns UpdateCaption, which moves the placeholder between the entry and the caption. Focus,
 * unfocus, SetError and Clear all recompute the underline, where a visible error outranks focus.
 * Keyboard and IsPassword are copied straight to the entry. NextView picks the return key and the
 * focus target on Completed, and Mask and IsPhone rebuild at most one MaskedEntryBehavior on the
 * entry.
 */
using TeltaVia.Views.Behaviors;
using Xamarin.Forms;

namespace TeltaVia.Views
{
    /// <summary>
    /// Text field with its placeholder as a caption above the text, an underline and an error line
    /// below. Completing it moves the focus to NextView. Mask and IsPhone format the typed text as
    /// MaskedEntryBehavior does; Prefix fills an empty field when it gets the focus.
    /// </summary>
    public class MaterialEntry : ContentView
    {
        private static readonly Color AccentColor = Color.FromHex("#1B66B7");
        private static readonly Color UnderlineColor = Color.FromHex("#9D9D9D");
        private static readonly Color ErrorColor = Color.FromHex("#E53935");

        /// <summary>
        /// Binds two-way by default, so typed text reaches the bound view model. It needs no change
        /// callback because the inner Entry's binding carries changes both ways.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(MaterialEntry), null, BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
            nameof(Placeholder), typeof(string), typeof(MaterialEntry), null,
            propertyChanged: (bindable, oldValue, newValue) => ((MaterialEntry)bindable).UpdateCaption());

        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(
            nameof(Keyboard), typeof(Keyboard), typeof(MaterialEntry), Keyboard.Default,
            propertyChanged: (bindable, oldValue, newValue) => ((MaterialEntry)bindable).EntryField.Keyboard = (Keyboard)newValue);

        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(
            nameof(IsPassword), typeof(bool), typeof(MaterialEntry), false,
            propertyChanged: (bindable, oldValue, newValue) => ((MaterialEntry)bindable).EntryField.IsPassword = (bool)newValue);

        public static readonly BindableProperty NextViewProperty = BindableProperty.Create(
            nameof(NextView), typeof(View), typeof(MaterialEntry), null,
            propertyChanged: (bindable, oldValue, newValue) => ((MaterialEntry)bindable).UpdateReturnType());

        public static readonly BindableProperty MaskProperty = BindableProperty.Create(
            nameof(Mask), typeof(string), typeof(MaterialEntry), null,
            propertyChanged: (bindable, oldValue, newValue) => ((MaterialEntry)bindable).UpdateMask());

        /// <summary>
        /// Has no change callback and is read only when the field gains focus, so changing it later
        /// leaves existing text alone.
        /// </summary>
        public static readonly BindableProperty PrefixProperty = BindableProperty.Create(
            nameof(Prefix), typeof(string), typeof(MaterialEntry), null);

        /// <summary>
        /// Shares UpdateMask with Mask, so the two can be set in either order and the behaviour is
        /// rebuilt with both values.
        /// </summary>
        public static readonly BindableProperty IsPhoneProperty = BindableProperty.Create(
            nameof(IsPhone), typeof(bool), typeof(MaterialEntry), false,
            propertyChanged: (bindable, oldValue, newValue) => ((MaterialEntry)bindable).UpdateMask());

        private readonly Label _captionLabel;
        private readonly BoxView _underline;
        private readonly Label _errorLabel;
        /// <summary>
        /// Holds the behaviour currently attached, so UpdateMask can remove it before adding a
        /// replacement.
        /// </summary>
        private MaskedEntryBehavior _maskedEntryBehavior;

        public MaterialEntry()
        {
            _captionLabel = new Label { FontSize = 12, TextColor = UnderlineColor, IsVisible = false };

            EntryField = new Entry();
            // The binding's source is this control, so a Text set from outside appears in the
            // entry and typing writes back through TextProperty.
            EntryField.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            // Handling TextChanged covers typing, outside sets of Text and the Prefix inserted on
            // focus.
            EntryField.TextChanged += (sender, e) => UpdateCaption();
            EntryField.Focused += OnEntryFieldFocused;
            EntryField.Unfocused += (sender, e) => UpdateUnderline();
            EntryField.Completed += OnEntryFieldCompleted;

            _underline = new BoxView { HeightRequest = 1, Color = UnderlineColor };
            _errorLabel = new Label { FontSize = 12, TextColor = ErrorColor, IsVisible = false };

            Content = new StackLayout
            {
                Spacing = 0,
                Children = { _captionLabel, EntryField, _underline, _errorLabel }
            };
        }

        /// <summary>
        /// The inner Entry; behaviours listen to its Focused and Unfocused events.
        /// </summary>
        public Entry EntryField { get; }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }

        /// <summary>
        /// The view that gets the focus when the user completes this field, usually the next
        /// MaterialEntry or the page's button.
        /// </summary>
        public View NextView
        {
            get => (View)GetValue(NextViewProperty);
            set => SetValue(NextViewProperty, value);
        }

        public string Mask
        {
            get => (string)GetValue(MaskProperty);
            set => SetValue(MaskProperty, value);
        }

        public string Prefix
        {
            get => (string)GetValue(PrefixProperty);
            set => SetValue(PrefixProperty, value);
        }

        public bool IsPhone
        {
            get => (bool)GetValue(IsPhoneProperty);
            set => SetValue(IsPhoneProperty, value);
        }

        /// <summary>
        /// Shows the message under the field and marks the underline.
        /// </summary>
        public void SetError(string message)
        {
            _errorLabel.Text = message;
            // A null or empty message hides the label. Visibility must be set before
            // UpdateUnderline, which reads it to choose the colour.
            _errorLabel.IsVisible = !string.IsNullOrEmpty(message);
            UpdateUnderline();
        }

        /// <summary>
        /// Removes a shown error; the text stays.
        /// </summary>
        public void Clear()
        {
            _errorLabel.Text = null;
            _errorLabel.IsVisible = false;
            UpdateUnderline();
        }

        private void OnEntryFieldFocused(object sender, FocusEventArgs e)
        {
            // Fills in the prefix only when the field is empty. For example, with Prefix "+7" an
            // empty field becomes "+7", while "+71" is left as it is. Setting the text raises
            // TextChanged, so the caption updates too.
            if (string.IsNullOrEmpty(EntryField.Text) && !string.IsNullOrEmpty(Prefix))
            {
                EntryField.Text = Prefix;
            }

            UpdateUnderline();
        }

        private void OnEntryFieldCompleted(object sender, System.EventArgs e)
        {
            if (NextView is MaterialEntry nextEntry)
            {
                // For a MaterialEntry, the focus goes to its inner Entry rather than to the
                // wrapping ContentView.
                nextEntry.EntryField.Focus();
            }
            else
            {
                // With no NextView, completing the field focuses nothing.
                NextView?.Focus();
            }
        }

        /// <summary>
        /// With text in the field the placeholder moves up into the caption.
        /// </summary>
        private void UpdateCaption()
        {
            var hasText = !string.IsNullOrEmpty(EntryField.Text);
            // For example, with Placeholder "Email" and text "a", the entry shows no placeholder
            // and the caption "Email" is visible. Clearing the text hides the caption and restores
            // the placeholder.
            EntryField.Placeholder = hasText ? null : Placeholder;
            _captionLabel.Text = Placeholder;
            _captionLabel.IsVisible = hasText && !string.IsNullOrEmpty(Placeholder);
        }

        private void UpdateUnderline()
        {
            // An error paints red even while focused. Otherwise, focus paints the accent colour
            // and the resting state is grey. The height follows focus alone: 2 while focused,
            // including with an error.
            _underline.Color = _errorLabel.IsVisible ? ErrorColor : EntryField.IsFocused ? AccentColor : UnderlineColor;
            _underline.HeightRequest = EntryField.IsFocused ? 2 : 1;
        }

        private void UpdateReturnType()
        {
            // Only a MaterialEntry target gets Next. Any other view, or null, gets Done, though
            // Completed still focuses that view.
            EntryField.ReturnType = NextView is MaterialEntry ? ReturnType.Next : ReturnType.Done;
        }

        private void UpdateMask()
        {
            // Removing the old behaviour first means changing Mask or IsPhone never stacks two
            // behaviours on the entry.
            if (_maskedEntryBehavior != null)
            {
                EntryField.Behaviors.Remove(_maskedEntryBehavior);
                _maskedEntryBehavior = null;
            }

            // With an empty Mask no behaviour is attached, so IsPhone alone has no effect.
            if (string.IsNullOrEmpty(Mask))
            {
                return;
            }

            _maskedEntryBehavior = new MaskedEntryBehavior { Mask = Mask, IsPhone = IsPhone };
            EntryField.Behaviors.Add(_maskedEntryBehavior);
        }
    }
}
