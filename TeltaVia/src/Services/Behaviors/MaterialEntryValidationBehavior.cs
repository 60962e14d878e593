/*
 * Validates a MaterialEntry when it loses focus and can scroll a surrounding ScrollView when it
 * gains focus. Attaching subscribes both handlers on the entry's inner EntryField, and detaching
 * removes them. Errors come from the binding context's INotifyDataErrorInfo for the property named
 * in PropertyName.
 */
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using TeltaVia.Views;

namespace TeltaVia.Services.Behaviors
{
    public class MaterialEntryValidationBehavior : Behavior<MaterialEntry>
    {
        /// <summary>
        /// The default of 0 turns focus scrolling off.
        /// </summary>
        public static readonly BindableProperty ScrollYOffsetOnFocusProperty =
            BindableProperty.Create(nameof(ScrollYOffsetOnFocus), typeof(int), typeof(MaterialEntryValidationBehavior),
                0);

        public static readonly BindableProperty ScrollViewContainerProperty =
            BindableProperty.Create(nameof(ScrollViewContainer), typeof(ScrollView),
                typeof(MaterialEntryValidationBehavior));

        private MaterialEntry _entry;
        /// <summary>
        /// Key passed to GetErrors; when it is null or empty, validation on unfocus is skipped.
        /// </summary>
        public string PropertyName { get; set; }

        public int ScrollYOffsetOnFocus
        {
            get => (int) GetValue(ScrollYOffsetOnFocusProperty);
            set => SetValue(ScrollYOffsetOnFocusProperty, value);
        }

        public ScrollView ScrollViewContainer
        {
            get => (ScrollView) GetValue(ScrollViewContainerProperty);
            set => SetValue(ScrollViewContainerProperty, value);
        }

        protected override void OnAttachedTo(MaterialEntry bindable)
        {
            base.OnAttachedTo(bindable);
            _entry = bindable;
            _entry.EntryField.Unfocused += OnUnfocused;
            _entry.EntryField.Focused += EntryFieldOnFocused;
        }

        /// <summary>
        /// Resets the container to the top without animation, waits 400 ms, then animates down by
        /// the offset from the current position. With an offset of 150 and ScrollY back at 0, the
        /// final target is y = 150.
        /// </summary>
        private async void EntryFieldOnFocused(object sender, FocusEventArgs e)
        {
            if (ScrollViewContainer == null || ScrollYOffsetOnFocus == 0)
            {
                return;
            }

            await ScrollViewContainer.ScrollToAsync(0, 0, false);
            await Task.Delay(400);
            await ScrollViewContainer.ScrollToAsync(ScrollViewContainer.ScrollX,
                ScrollViewContainer.ScrollY + ScrollYOffsetOnFocus, true);
        }

        private void OnUnfocused(object sender, FocusEventArgs e)
        {
            var bindingContext = _entry.BindingContext as INotifyDataErrorInfo;
            if (bindingContext == null || string.IsNullOrEmpty(PropertyName))
            {
                return;
            }

            // Every error must be a string, because Cast<string> throws on other types during
            // ToList. Only the first error is shown, and an empty list clears the entry.
            var errors = bindingContext.GetErrors(PropertyName).Cast<string>().ToList();
            if (errors.Any())
            {
                _entry.SetError(errors.First());
            }
            else
            {
                _entry.Clear();
            }
        }

        protected override void OnDetachingFrom(MaterialEntry bindable)
        {
            base.OnDetachingFrom(bindable);
            // Unhooks from the same EntryField and drops the reference, so the behavior no longer
            // holds the entry.
            _entry.EntryField.Unfocused -= OnUnfocused;
            _entry.EntryField.Focused -= EntryFieldOnFocused;
            _entry = null;
        }
    }
}
