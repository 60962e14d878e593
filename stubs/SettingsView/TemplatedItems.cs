// Stand-in for the AiForms.SettingsView package (assembly SettingsView): makes sections or cells from ItemsSource and ItemTemplate.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    /// <summary>
    /// Keeps one element per item of the items source at the start of the target list, made
    /// from the template (or the template a selector picks; an item it picks none for gets no
    /// element) with the item as BindingContext. Elements added to the target by other means
    /// stay after them. A change of an observable items source makes the elements anew.
    /// </summary>
    internal class TemplatedItems<T> where T : BindableObject
    {
        private readonly IList<T> _target;
        private readonly BindableObject _container;
        private readonly List<T> _made = new List<T>();
        private IEnumerable _itemsSource;
        private DataTemplate _itemTemplate;

        public TemplatedItems(IList<T> target, BindableObject container)
        {
            _target = target;
            _container = container;
        }

        public void Update(IEnumerable itemsSource, DataTemplate itemTemplate)
        {
            if (_itemsSource is INotifyCollectionChanged oldSource)
            {
                oldSource.CollectionChanged -= OnItemsSourceCollectionChanged;
            }

            _itemsSource = itemsSource;
            _itemTemplate = itemTemplate;

            if (_itemsSource is INotifyCollectionChanged newSource)
            {
                newSource.CollectionChanged += OnItemsSourceCollectionChanged;
            }

            Make();
        }

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Make();
        }

        private void Make()
        {
            foreach (var element in _made)
            {
                _target.Remove(element);
            }

            _made.Clear();

            if (_itemsSource == null || _itemTemplate == null)
            {
                return;
            }

            foreach (var item in _itemsSource)
            {
                var template = _itemTemplate is DataTemplateSelector selector
                    ? selector.SelectTemplate(item, _container)
                    : _itemTemplate;
                if (template == null)
                {
                    continue;
                }

                var element = (T)template.CreateContent();
                element.BindingContext = item;
                _target.Insert(_made.Count, element);
                _made.Add(element);
            }
        }
    }
}
