// Stands in for Xamarin.Forms.Platform.Android.ImageCellRenderer.
namespace Xamarin.Forms.Platform.Android
{
    public class ImageCellRenderer : CellRenderer
    {
    }
}
