/*
 * Builds the list cell used for timer entries and chooses a cell template for each setting entry
 * based on its type. The timer template makes a command cell that, when tapped, runs the page view
 * model's edit command with the tapped timer as parameter. The cell shows the timer's time as its
 * title and its period as its description. The selector maps each parameter type to one of its
 * template properties, and any property left unset yields a null template.
 */
using System;

using AiForms.Renderers;
using TeltaVia.Models.Settings;
using TeltaVia.ViewModels.Settings;
using TeltaVia.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microcharts;
using Microcharts.Forms;

namespace TeltaVia.Views.Settings
{
    public partial class SettingPage : BaseContentPage<SettingPageViewModel>
    {
        private DataTemplate CreateTimerCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new CommandCell();
                // The source is the page itself, so the command comes from the page's binding
                // context rather than from the timer item bound to the cell.
                cell.SetBinding(CommandCell.CommandProperty, new Binding("BindingContext.EditTimerCommand", source: this));
                // The "." path passes the cell's own binding context, which is the timer item, as
                // the command parameter.
                cell.SetBinding(CommandCell.CommandParameterProperty, new Binding("."));
                cell.SetBinding(CellBase.TitleProperty, new Binding(nameof(SettingsTimer.TimeText)));

                // The page resources are checked before the application resources, and if neither
                // defines SecondColor the title keeps its default color.
                if (Resources.TryGetValue("SecondColor", out var color)
                    || (Application.Current != null && Application.Current.Resources.TryGetValue("SecondColor", out color)))
                {
                    cell.TitleColor = (Color)color;
                }

                cell.SetBinding(CellBase.DescriptionProperty, new Binding(nameof(SettingsTimer.PeriodText)));
                cell.SetValue(LabelCell.IgnoreUseDescriptionAsValueProperty, true);
                return cell;
            });
        }
    }

    public class SettingsCellTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CheckBoxCellTemplate { get; set; }
        public DataTemplate RangeCellTemplate { get; set; }
        public DataTemplate ListCellTemplate { get; set; }
        public DataTemplate BitmaskCellTemplate { get; set; }
        public DataTemplate TextCellTemplate { get; set; }
        public DataTemplate PhoneCellTemplate { get; set; }
        public DataTemplate EmailCellTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items that are not a SettingsParameter get no template.
            if (!(item is SettingsParameter viewModel))
                return null;

            if (viewModel.Type == null)
                return null;

            switch (viewModel.Type)
            {
                case SettingsParameterType.None:
                    return null;
                case SettingsParameterType.Checkbox:
                    return CheckBoxCellTemplate;
                case SettingsParameterType.Range:
                    return RangeCellTemplate;
                case SettingsParameterType.List:
                    return ListCellTemplate;
                case SettingsParameterType.Bitmask:
                    return BitmaskCellTemplate;
                case SettingsParameterType.Text:
                    return TextCellTemplate;
                case SettingsParameterType.Phone:
                    return PhoneCellTemplate;
                case SettingsParameterType.Email:
                    return EmailCellTemplate;
            }

            // Reached for any type value without a case above, which also returns no template.
            return null;
        }
    }
}
