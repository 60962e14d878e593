/*
 * Records which page tooltips have already been shown, with one stored flag per view model type
 * plus a global switch, all kept in the permanent local settings with this service as owner. Once
 * the global switch is on, no tooltip is shown and nothing more is recorded.
 */
using System;
using TeltaVia.Services.Storage.PermanentLocalSettings;

namespace TeltaVia.Services.Tooltip
{
    public class TooltipControlService : ITooltipControlService
    {
        private readonly IPermanentLocalSettings _permanentLocalSettings;

        public TooltipControlService(IPermanentLocalSettings permanentLocalSettings)
        {
            _permanentLocalSettings = permanentLocalSettings;
        }

        private bool BlockAllTooltips
        {
            get => _permanentLocalSettings.GetProperty<bool>(this, false);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        /// <summary>
        /// Uses only the simple type name, so view model types with the same name in different
        /// namespaces share one flag.
        /// </summary>
        private string GetTooltipControlSettingName(Type pageViewModelType)
        {
            return pageViewModelType.Name;
        }

        public bool NeedToShowTooltip(Type pageViewModelType)
        {
            if (BlockAllTooltips)
                return false;
            return !_permanentLocalSettings.GetProperty<bool>(this, false, GetTooltipControlSettingName(pageViewModelType));
        }

        public void TooltipHasShown(Type pageViewModelType)
        {
            if (BlockAllTooltips)
                return;
            
            _permanentLocalSettings.SetProperty(this, true, GetTooltipControlSettingName(pageViewModelType));
        }

        public void DisableAllTooltips()
        {
            BlockAllTooltips = true;
        }
    }
}
