/*
 * Shows a toast message with the given text.
 */
namespace TeltaVia.Services.UserInteraction
{
    public interface IToastPresenter
    {
        void ShowToast(string text);
    }
}
