/*
 * Builds the data templates for two kinds of settings cells: a picker cell and an entry cell. Each
 * template binds the cell to properties of its list item by name. The picker's command comes from
 * the page's view model instead of the item. Tapping a picker cell passes its current SelectedItem
 * to SelectedValue.
 */
using AiForms.Renderers;
using Autofac;
using TeltaVia.Models.Settings;
using TeltaVia.ViewModels.Settings;
using TeltaVia.Views.Common;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Settings
{
    public partial class SettingPage : BaseContentPage<SettingPageViewModel>
    {
        private DataTemplate CreatePickerCellTemplate()
        {
            // The factory runs once per cell, so each item gets a new cell with its own bindings
            // and its own Tapped subscription.
            return new DataTemplate(() =>
            {
                var pickerCell = new PickerCell();
                pickerCell.SetBinding(CellBase.TitleProperty, "Name");
                pickerCell.SetBinding(PickerCell.PageTitleProperty, "Name");
                pickerCell.SetBinding(CellBase.DescriptionProperty, "Description");
                pickerCell.SetBinding(PickerCell.ItemsSourceProperty, "ListValues");
                pickerCell.SetBinding(PickerCell.SelectedItemsProperty, "SelectedListValues");
                pickerCell.SetBinding(Cell.IsEnabledProperty, "IsEnabled");
                // The source is the page, so this path goes through the page's BindingContext (the
                // view model), not the item that is each cell's context.
                pickerCell.SetBinding(PickerCell.SelectedCommandProperty, new Binding("BindingContext.SelectedCommand", source: this));
                // Set as a fixed value, not a binding, so list entries are always shown by their
                // Name property.
                pickerCell.SetValue(PickerCell.DisplayMemberProperty, "Name");
                pickerCell.Tapped += PickerCell_OnTapped;
                return pickerCell;
            });
        }

        private DataTemplate CreateEntryCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var entryCell = new AiForms.Renderers.EntryCell();
                entryCell.SetBinding(CellBase.TitleProperty, "Name");
                entryCell.SetBinding(CellBase.DescriptionProperty, "Description");
                entryCell.SetBinding(AiForms.Renderers.EntryCell.ValueTextProperty, "StringValue");
                // Every entry cell gets a text keyboard, whatever its item holds.
                entryCell.SetValue(AiForms.Renderers.EntryCell.KeyboardProperty, Keyboard.Text);
                return entryCell;
            });
        }

        public async void PickerCell_OnTapped(object sender, System.EventArgs e)
        {
            // The sender is the cell that this handler was attached to in the picker template.
            var pickerCell = sender as PickerCell;
            pickerCell.SelectedValue( pickerCell.SelectedItem);
        }
    }
}
