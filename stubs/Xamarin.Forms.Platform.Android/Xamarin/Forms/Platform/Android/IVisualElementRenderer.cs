// Stands in for Xamarin.Forms.Platform.Android.IVisualElementRenderer: the native side of an element.
namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        void UpdateLayout();
    }
}
