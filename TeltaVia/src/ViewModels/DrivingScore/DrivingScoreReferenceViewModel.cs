/*
 * Defines a page view model with no members of its own; its connectivity flags and subtitle come
 * entirely from BasePageViewModel.
 */
using TeltaVia.Services.Commands;
using TeltaVia.Services.Device.DrivingScore;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.DrivingScore
{
    public class DrivingScoreReferenceViewModel:BasePageViewModel
    {
        public DrivingScoreReferenceViewModel()
        {
           
        }
    }
}
