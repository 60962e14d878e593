/*
 * Refreshes the application widget and reports whether a widget instance exists.
 */
namespace TeltaVia.Services.Widget
{
    public interface IApplicationWidgetService
    {
        void UpdateWidget();
        bool HasWidgetInstance();
    }
}
