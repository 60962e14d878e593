/*
 * Builds settings list rows whose icon, title and description come from each item, with taps sent
 * to the page's view model.
 */
using AiForms.Renderers;
using TeltaVia.ViewModels.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Settings
{
    public partial class SettingPage : Common.BaseContentPage<ViewModels.Settings.SettingPageViewModel>
    { 
        private DataTemplate CreateSettingsNodeTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new CommandCell();
                cell.SetBinding(CellBase.IconSourceProperty, "Icon");
                cell.SetBinding(CellBase.TitleProperty, "Title");
                cell.SetBinding(CellBase.DescriptionProperty, "Description");
                // The cell's own binding context is its item, so the command is read from the
                // page's BindingContext instead.
                cell.SetBinding(CommandCell.CommandProperty, new Binding("BindingContext.GoToSettingsNodeCommand", source: Page));
                // Passes the bound item itself as the command argument.
                cell.SetBinding(CommandCell.CommandParameterProperty, ".");
                cell.SetValue(LabelCell.IgnoreUseDescriptionAsValueProperty, true);
                cell.SetValue(CellBase.IconSizeProperty, new Size(24, 24));
                cell.SetValue(CellBase.IconRadiusProperty, 0d);
                return cell;
            });
        }
    }
}
