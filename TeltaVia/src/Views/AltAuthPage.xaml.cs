/*
 * Code-behind for a page whose four framed pins react to the view model's HasErrors property. The
 * page subscribes to the view model's PropertyChanged while on screen and unsubscribes when it
 * disappears. When HasErrors becomes true the pins turn red and the Pins grid shakes; when it
 * becomes false the colors return to defaults. The back button is blocked for a missing view model
 * or the Registration type, and otherwise runs ICloseApp.
 */
using System.ComponentModel;
using Autofac;
using TeltaVia.Models;
using TeltaVia.Services.Lifecycle;
using TeltaVia.ViewModels;
using TeltaVia.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AltAuthPage : BaseContentPage<AltAuthPageViewModel>
    {
        public AltAuthPage()
        {
            InitializeComponent();
        }

        // The layout is built in code by __InitComponentRuntime (AltAuthPage.Layout.xaml.cs), which
        // fills these named elements.
        private Frame Pin0, Pin1, Pin2, Pin3;
        private Grid Pins;

        private void InitializeComponent() => __InitComponentRuntime();

        /// <summary>
        /// Null when BindingContext is unset or of another type, which is why each override checks
        /// it first.
        /// </summary>
        public AltAuthPageViewModel AltAuthPageViewModel => BindingContext as AltAuthPageViewModel;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            if (AltAuthPageViewModel == null)
            {
                return;
            }

            // Pairs with the removal in OnDisappearing, so changes stop reaching the page once it
            // leaves the screen.
            AltAuthPageViewModel.PropertyChanged += AltAuthPageViewModelOnPropertyChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            
            if (AltAuthPageViewModel == null)
            {
                return;
            }

            AltAuthPageViewModel.PropertyChanged -= AltAuthPageViewModelOnPropertyChanged;
        }

        async void AltAuthPageViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only HasErrors changes the pins; other property names are ignored.
            if (e.PropertyName.Equals("HasErrors"))
            {
                if (AltAuthPageViewModel.HasErrors)
                {
                    Pin0.BorderColor = Color.Red;
                    
                    Pin0.BackgroundColor = Color.Red;
                    Pin1.BorderColor = Color.Red;
                    
                    Pin1.BackgroundColor = Color.Red;
                    Pin2.BorderColor = Color.Red;
                    
                    Pin2.BackgroundColor = Color.Red;
                    Pin3.BorderColor = Color.Red;
                    
                    Pin3.BackgroundColor = Color.Red;

                    // Six 50 ms steps alternate direction with shrinking amplitude (15, 10, 5),
                    // giving a damped shake of about 300 ms.
                    await Pins.TranslateTo(-15, 0, 50);
                    await Pins.TranslateTo(15, 0, 50);
                    await Pins.TranslateTo(-10, 0, 50);
                    await Pins.TranslateTo(10, 0, 50);
                    await Pins.TranslateTo(-5, 0, 50);
                    await Pins.TranslateTo(5, 0, 50);

                    // The last step leaves the grid at +5, so this returns it to rest.
                    Pins.TranslationX = 0;
                }
                else
                {
                    // Color.Default undoes the red on each frame.
                    Pin0.BorderColor = Color.Default;
                    Pin0.BackgroundColor = Color.Default;
                    Pin1.BorderColor = Color.Default;
                    Pin1.BackgroundColor = Color.Default;
                    Pin2.BorderColor = Color.Default;
                    Pin2.BackgroundColor = Color.Default;
                    Pin3.BorderColor = Color.Default;
                    Pin3.BackgroundColor = Color.Default;
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so no back navigation happens.
            if (AltAuthPageViewModel == null)
            {
                return true;
            }

            if (AltAuthPageViewModel.AltAuthPresentationType == AltAuthPresentationType.Registration)
            {
                return true;
            }

            // Any other presentation type runs ICloseApp, then returns false to allow default back
            // handling.
            IoC.Container.Resolve<ICloseApp>().Execute();
            
            return false;
        }
    }
}
