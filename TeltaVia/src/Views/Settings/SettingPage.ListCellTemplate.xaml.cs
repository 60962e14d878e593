/*
 * Builds a template that shows each list-type setting as a single-choice picker cell bound to the
 * item, with its selection command taken from the page's view model.
 */
using AiForms.Renderers;
using FluentValidation;
using Rg.Plugins.Popup.Services;
using TeltaVia.Exceptions;
using TeltaVia.Services;
using TeltaVia.ViewModels.Settings;
using TeltaVia.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Settings
{
    public partial class SettingPage : BaseContentPage<SettingPageViewModel>
    {
        private DataTemplate CreateListCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new PickerCell();
                cell.SetBinding(CellBase.TitleProperty, "Name");
                cell.SetBinding(PickerCell.PageTitleProperty, "Name");
                cell.SetBinding(CellBase.DescriptionProperty, "Description");
                cell.SetBinding(PickerCell.ItemsSourceProperty, "ListValues");
                cell.SetBinding(PickerCell.SelectedItemsProperty, "SelectedListValues");
                cell.SetBinding(Cell.IsEnabledProperty, "IsEnabled");
                // The cell's context is the setting item, so the binding source is the page, whose
                // view model holds SelectedCommand.
                cell.SetBinding(PickerCell.SelectedCommandProperty, new Binding("BindingContext.SelectedCommand", source: this));
                // Each option in ListValues is shown by its Name property.
                cell.SetValue(PickerCell.DisplayMemberProperty, "Name");
                // A limit of 1 makes the picker single-choice, though the choice is still held in
                // SelectedListValues.
                cell.SetValue(PickerCell.MaxSelectedNumberProperty, 1);
                cell.SetValue(PickerCell.UsePickToCloseProperty, true);
                cell.Tapped += PickerCell_OnTapped;
                return cell;
            });
        }
    }
}
