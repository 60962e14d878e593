/*
 * Contract for page view models: asynchronous pause and resume, settable titles, and internet and
 * BLE connection flags, on top of IViewModelInitializable.
 */
using System.Threading.Tasks;

namespace TeltaVia.ViewModels.Common
{
    public interface IBasePageViewModel : IViewModelInitializable
    {
        Task PauseAsync();

        Task ResumeAsync();

        string Title { get; set; }

        string InternalTitle { get; set; }

        bool HasInternetConnection { get; set; }

        bool HasBleConnection { get; set; }
    }
}
