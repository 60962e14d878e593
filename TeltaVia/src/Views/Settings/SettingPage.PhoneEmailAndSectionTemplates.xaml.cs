/*
 * Builds the data templates for the settings page: telephone and email entry cells bound to a
 * parameter's name, description and string value, and sections bound to a title and a parameter
 * list. Each section's item template is a selector found by key, first in the page's resources and
 * then in the application's. The lookup runs inside the section factory, so the key must be
 * registered before any section is built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TeltaVia.ViewModels.Common;
using TeltaVia.ViewModels.Settings;
using TeltaVia.Views.Common;


using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.ComponentModel;
using Rg.Plugins.Popup.Pages;
using TeltaVia.Extensions;
using TeltaVia.Models.Settings;
using Sv = AiForms.Renderers;

namespace TeltaVia.Views.Settings
{
    public partial class SettingPage : BaseContentPage<SettingPageViewModel>
    {
        private const string SettingsCellTemplateSelectorKey = "SettingsCellTemplateSelector";

        private static DataTemplate CreatePhoneParameterTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new Sv.EntryCell();
                cell.SetBinding(Sv.CellBase.TitleProperty, nameof(SettingsParameter.Name));
                cell.SetBinding(Sv.CellBase.DescriptionProperty, nameof(SettingsParameter.Description));
                cell.SetBinding(Sv.EntryCell.ValueTextProperty, nameof(SettingsParameter.StringValue));
                // Only the phone template shows the validation error, as hint text.
                cell.SetBinding(Sv.CellBase.HintTextProperty, nameof(SettingsParameter.ValidationError));
                // The keyboard is a fixed value, not a binding.
                cell.SetValue(Sv.EntryCell.KeyboardProperty, Keyboard.Telephone);
                return cell;
            });
        }

        private static DataTemplate CreateEmailParameterTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new Sv.EntryCell();
                cell.SetBinding(Sv.CellBase.TitleProperty, nameof(SettingsParameter.Name));
                cell.SetBinding(Sv.CellBase.DescriptionProperty, nameof(SettingsParameter.Description));
                cell.SetBinding(Sv.EntryCell.ValueTextProperty, nameof(SettingsParameter.StringValue));
                cell.SetValue(Sv.EntryCell.KeyboardProperty, Keyboard.Email);
                return cell;
            });
        }

        /// <summary>
        /// Not static, because the lookup reads this page's Resources.
        /// </summary>
        private DataTemplate CreateSectionTemplate()
        {
            return new DataTemplate(() =>
            {
                var section = new Sv.Section();
                section.SetBinding(TableSectionBase.TitleProperty, nameof(SettingsSection.Title));
                section.SetBinding(Sv.Section.ItemsSourceProperty, nameof(SettingsSection.Parameters));
                // The lookup runs again for each section created, and throws if the key is
                // missing.
                section.ItemTemplate = FindCellTemplateSelector();
                return section;
            });
        }

        private DataTemplate FindCellTemplateSelector()
        {
            // Page resources are checked first, so they override an application-wide entry with
            // the same key.
            if (Resources != null && Resources.TryGetValue(SettingsCellTemplateSelectorKey, out var selector))
            {
                // A DataTemplateSelector derives from DataTemplate, so the cast holds for a
                // selector.
                return (DataTemplate)selector;
            }

            if (Application.Current?.Resources != null
                && Application.Current.Resources.TryGetValue(SettingsCellTemplateSelectorKey, out selector))
            {
                return (DataTemplate)selector;
            }

            // Reached only when neither dictionary holds the key.
            throw new KeyNotFoundException($"StaticResource not found for key {SettingsCellTemplateSelectorKey}");
        }
    }
}
