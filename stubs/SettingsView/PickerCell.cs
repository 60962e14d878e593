// Stand-in for the AiForms.SettingsView package (assembly SettingsView): a cell for picking items of a list.
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    /// <summary>
    /// The picked items are kept in SelectedItems, the bound list itself, changed in place.
    /// </summary>
    public class PickerCell : LabelCell
    {
        public static readonly BindableProperty PageTitleProperty =
            BindableProperty.Create(nameof(PageTitle), typeof(string), typeof(PickerCell));

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(PickerCell));

        /// <summary>
        /// Two-way by default, like SelectedItem.
        /// </summary>
        public static readonly BindableProperty SelectedItemsProperty =
            BindableProperty.Create(nameof(SelectedItems), typeof(IList), typeof(PickerCell), null, BindingMode.TwoWay);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(PickerCell), null, BindingMode.TwoWay);

        public static readonly BindableProperty SelectedCommandProperty =
            BindableProperty.Create(nameof(SelectedCommand), typeof(ICommand), typeof(PickerCell));

        public static readonly BindableProperty DisplayMemberProperty =
            BindableProperty.Create(nameof(DisplayMember), typeof(string), typeof(PickerCell));

        public static readonly BindableProperty SubDisplayMemberProperty =
            BindableProperty.Create(nameof(SubDisplayMember), typeof(string), typeof(PickerCell));

        public static readonly BindableProperty MaxSelectedNumberProperty =
            BindableProperty.Create(nameof(MaxSelectedNumber), typeof(int), typeof(PickerCell), 0);

        public static readonly BindableProperty UsePickToCloseProperty =
            BindableProperty.Create(nameof(UsePickToClose), typeof(bool), typeof(PickerCell), false);

        /// <summary>
        /// The title of the page the items are picked on.
        /// </summary>
        public string PageTitle
        {
            get => (string)GetValue(PageTitleProperty);
            set => SetValue(PageTitleProperty, value);
        }

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public IList SelectedItems
        {
            get => (IList)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        /// <summary>
        /// The item picked last.
        /// </summary>
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// Runs with SelectedItems after each pick.
        /// </summary>
        public ICommand SelectedCommand
        {
            get => (ICommand)GetValue(SelectedCommandProperty);
            set => SetValue(SelectedCommandProperty, value);
        }

        /// <summary>
        /// The property of an item shown as its name.
        /// </summary>
        public string DisplayMember
        {
            get => (string)GetValue(DisplayMemberProperty);
            set => SetValue(DisplayMemberProperty, value);
        }

        /// <summary>
        /// The property of an item shown under its name.
        /// </summary>
        public string SubDisplayMember
        {
            get => (string)GetValue(SubDisplayMemberProperty);
            set => SetValue(SubDisplayMemberProperty, value);
        }

        /// <summary>
        /// How many items can be picked at once; 0 means any number.
        /// </summary>
        public int MaxSelectedNumber
        {
            get => (int)GetValue(MaxSelectedNumberProperty);
            set => SetValue(MaxSelectedNumberProperty, value);
        }

        /// <summary>
        /// The picker page closes as soon as an item is picked.
        /// </summary>
        public bool UsePickToClose
        {
            get => (bool)GetValue(UsePickToCloseProperty);
            set => SetValue(UsePickToCloseProperty, value);
        }

        /// <summary>
        /// The user picks an item: it joins SelectedItems, pushing out the earliest pick when
        /// MaxSelectedNumber is reached, becomes SelectedItem, and SelectedCommand runs. Picking
        /// nothing (null) changes nothing.
        /// </summary>
        public void SelectedValue(object item)
        {
            if (item == null)
            {
                return;
            }

            var selectedItems = SelectedItems;
            if (selectedItems != null && !selectedItems.Contains(item))
            {
                if (MaxSelectedNumber > 0 && selectedItems.Count >= MaxSelectedNumber)
                {
                    selectedItems.RemoveAt(0);
                }

                selectedItems.Add(item);
            }

            SelectedItem = item;

            var command = SelectedCommand;
            if (command != null && command.CanExecute(selectedItems))
            {
                command.Execute(selectedItems);
            }
        }
    }
}
