// Stand-in for the AiForms.SettingsView package (assembly SettingsView): a cell showing any view, which shares the cell's BindingContext.
using Xamarin.Forms;

namespace AiForms.Renderers
{
    [ContentProperty(nameof(Content))]
    public class CustomCell : CellBase
    {
        public static readonly BindableProperty UseFullSizeProperty =
            BindableProperty.Create(nameof(UseFullSize), typeof(bool), typeof(CustomCell), false);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(CustomCell),
                propertyChanged: (bindable, oldValue, newValue) => ((CustomCell)bindable).OnContentChanged((View)oldValue, (View)newValue));

        /// <summary>
        /// The content spans the whole cell, with no room kept for an icon or title.
        /// </summary>
        public bool UseFullSize
        {
            get => (bool)GetValue(UseFullSizeProperty);
            set => SetValue(UseFullSizeProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Content != null)
            {
                SetInheritedBindingContext(Content, BindingContext);
            }
        }

        private void OnContentChanged(View oldContent, View newContent)
        {
            if (oldContent != null)
            {
                oldContent.Parent = null;
            }

            if (newContent != null)
            {
                newContent.Parent = this;
                SetInheritedBindingContext(newContent, BindingContext);
            }
        }
    }
}
