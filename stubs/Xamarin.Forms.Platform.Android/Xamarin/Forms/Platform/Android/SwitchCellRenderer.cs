// Stands in for Xamarin.Forms.Platform.Android.SwitchCellRenderer.
namespace Xamarin.Forms.Platform.Android
{
    public class SwitchCellRenderer : CellRenderer
    {
    }
}
