// Stand-in for the AiForms.SettingsView package (assembly SettingsView): the settings list, its sections in Root.
using System.Collections;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    /// <summary>
    /// Holds the sections written in Root and, before them, one section per item of ItemsSource
    /// made from ItemTemplate with the item as its BindingContext. The other sections inherit
    /// this view's BindingContext.
    /// </summary>
    [ContentProperty(nameof(Root))]
    public class SettingsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SettingsView),
                propertyChanged: (bindable, oldValue, newValue) => ((SettingsView)bindable).UpdateSections());

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SettingsView),
                propertyChanged: (bindable, oldValue, newValue) => ((SettingsView)bindable).UpdateSections());

        public static readonly BindableProperty HasUnevenRowsProperty =
            BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(SettingsView), false);

        public static readonly BindableProperty UseDescriptionAsValueProperty =
            BindableProperty.Create(nameof(UseDescriptionAsValue), typeof(bool), typeof(SettingsView), false);

        public static readonly BindableProperty ShowArrowIndicatorForAndroidProperty =
            BindableProperty.Create(nameof(ShowArrowIndicatorForAndroid), typeof(bool), typeof(SettingsView), false);

        private readonly TemplatedItems<Section> _templatedSections;

        public SettingsView()
        {
            _templatedSections = new TemplatedItems<Section>(Root, this);
        }

        public SettingsRoot Root { get; } = new SettingsRoot();

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public bool HasUnevenRows
        {
            get => (bool)GetValue(HasUnevenRowsProperty);
            set => SetValue(HasUnevenRowsProperty, value);
        }

        /// <summary>
        /// Shows a cell's Description where its value would be, unless the cell opts out.
        /// </summary>
        public bool UseDescriptionAsValue
        {
            get => (bool)GetValue(UseDescriptionAsValueProperty);
            set => SetValue(UseDescriptionAsValueProperty, value);
        }

        public bool ShowArrowIndicatorForAndroid
        {
            get => (bool)GetValue(ShowArrowIndicatorForAndroidProperty);
            set => SetValue(ShowArrowIndicatorForAndroidProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetInheritedBindingContext(Root, BindingContext);
        }

        private void UpdateSections()
        {
            _templatedSections.Update(ItemsSource, ItemTemplate);
        }
    }
}
