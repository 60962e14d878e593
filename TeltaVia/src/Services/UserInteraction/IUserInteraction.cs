/*
 * Shows modal dialogs: a confirmation that returns a bool and defaults to OK and Cancel buttons,
 * an alert, and an action sheet that returns a string.
 */
using System.Threading.Tasks;

namespace TeltaVia.Services.UserInteraction
{
    public interface IUserInteraction
    {
        Task<bool> ShowConfirmationAsync(string message, string title = null, string ok = "OK", string cancel = "Cancel");
        Task ShowAlertAsync(string message, string title = null, string ok = "OK");
        Task<string> DisplayActionSheetAsync(string title, string cancel, string destruction, params string[] buttons);
    }
}
