/*
 * Page contract whose get-only ViewModel and SetBindingContext share one IBasePageViewModel type,
 * with a settable title and home-page flag.
 */
using TeltaVia.ViewModels.Common;

namespace TeltaVia.Views.Common
{
    public interface IBaseContentPage<T>
        where T : IBasePageViewModel
    {
        T ViewModel { get; }

        void SetBindingContext(T bindingContext);

        string PageTitle { get; set; }

        bool IsHomePage { get; set; }
    }
}
