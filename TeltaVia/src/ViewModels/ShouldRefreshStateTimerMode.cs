/*
 * Two timer modes numbered from one, so a zero (default) value matches neither.
 */
namespace TeltaVia.ViewModels
{
    public enum ShouldRefreshStateTimerMode
    {
        Normal = 1,
        Often = 2,
    }
}
