// Stand-in for the AiForms.SettingsView package (assembly SettingsView): a titled group of cells.
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    /// <summary>
    /// Holds the cells written in it and, before them, one cell per item of ItemsSource made from
    /// ItemTemplate (or the template a selector picks) with the item as its BindingContext.
    /// </summary>
    public class Section : TableSectionBase<Cell>
    {
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(Section), true);

        public static readonly BindableProperty FooterTextProperty =
            BindableProperty.Create(nameof(FooterText), typeof(string), typeof(Section));

        public static readonly BindableProperty HeaderHeightProperty =
            BindableProperty.Create(nameof(HeaderHeight), typeof(double), typeof(Section), -1d);

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Section),
                propertyChanged: (bindable, oldValue, newValue) => ((Section)bindable).UpdateCells());

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Section),
                propertyChanged: (bindable, oldValue, newValue) => ((Section)bindable).UpdateCells());

        private readonly TemplatedItems<Cell> _templatedCells;

        public Section()
        {
            _templatedCells = new TemplatedItems<Cell>(this, this);
            CollectionChanged += OnCellsChanged;
        }

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public string FooterText
        {
            get => (string)GetValue(FooterTextProperty);
            set => SetValue(FooterTextProperty, value);
        }

        public double HeaderHeight
        {
            get => (double)GetValue(HeaderHeightProperty);
            set => SetValue(HeaderHeightProperty, value);
        }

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

        /// <summary>
        /// Templated cells always go in ahead of the written cells here, while AiForms.SettingsView
        /// puts them at the index its TemplateStartIndex property gives.
        /// </summary>
        private void UpdateCells()
        {
            _templatedCells.Update(ItemsSource, ItemTemplate);
        }

        /// <summary>
        /// A cell knows the section it is in, e.g. a radio cell sets the section's selected value.
        /// </summary>
        private void OnCellsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var cell in e.OldItems)
                {
                    if (cell is CellBase cellBase && cellBase.Section == this)
                    {
                        cellBase.Section = null;
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (var cell in e.NewItems)
                {
                    if (cell is CellBase cellBase)
                    {
                        cellBase.Section = this;
                    }
                }
            }
        }
    }
}
