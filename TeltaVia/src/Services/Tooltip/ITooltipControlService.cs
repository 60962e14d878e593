/*
 * Tracks, per page view-model type, whether its tooltip still needs showing, and can disable all
 * tooltips.
 */
using System;

namespace TeltaVia.Services.Tooltip
{
    public interface ITooltipControlService
    {
        bool NeedToShowTooltip(Type pageViewModelType);
        void TooltipHasShown(Type pageViewModelType);
        void DisableAllTooltips();
    }
}
