/*
 * Code-behind for a page bound to ObservableObjectsPageViewModel, reached by casting
 * BindingContext. The constructor builds the layout, copies a converter from the application
 * resources into the page resources, then creates a one-slot semaphore. Each tap on the open
 * button takes that slot, rotates the button, runs the view model's route command and frees the
 * slot, so taps that overlap are dropped.
 */
using System;
using System.Threading;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.Common;
using TeltaVia.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObservableObjectsPage : BaseContentPage<ObservableObjectsPageViewModel>
    {
        /// <summary>
        /// Yields null when BindingContext is unset or of another type.
        /// </summary>
        public ObservableObjectsPageViewModel ObservableObjectsPageViewModel
            => BindingContext as ObservableObjectsPageViewModel;

        readonly SemaphoreSlim _openSemaphore;

        public ObservableObjectsPage()
        {
            InitializeComponent();
            // The device row (LoadDataTemplate) reads its converter from the page resources only.
            Resources.Add("DeviceSelectedColorConverter", Application.Current.Resources["DeviceSelectedColorConverter"]);
            _openSemaphore = new SemaphoreSlim(1);
        }

        // InitializeComponent (ObservableObjectsPage.Layout.xaml.cs) builds the page in code and fills
        // these; the three row templates come from the other pieces.
        private ObservableObjectsPage This;
        private Image OpenButton;

        /// <summary>
        /// CreateContent builds a new view each time it is called.
        /// </summary>
        private object LoadObjectDataTemplate() => CreateObjectItemTemplate().CreateContent();

        private object LoadDeviceDataTemplate() => LoadDataTemplate();

        private object LoadBeaconDataTemplate() => CreateObjectOrDeviceTemplate().CreateContent();

        private async void OnOpenClicked(object sender, EventArgs e)
        {
            // A zero timeout returns false at once while an open is running, so the tap is
            // ignored, not queued.
            if (!await _openSemaphore.WaitAsync(0))
            {
                return;
            }

            try
            {
                await OpenButton.RotateTo(112.5, 125, Easing.Linear);

                await ObservableObjectsPageViewModel.RouteToObjectTypeSelectCommand
                    .ExecuteAsync();
            }
            finally
            {
                // Releasing in finally means a failing rotation or command cannot leave the button
                // locked.
                _openSemaphore.Release();
            }
        }
    }
}
