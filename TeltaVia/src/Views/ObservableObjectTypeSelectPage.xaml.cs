/*
 * Shows a popup for picking an object type to add, as labeled icon rows that rise above a close
 * button. When the page appears it builds one row per type, each of which on tap runs the view
 * model's route command with the type name as its parameter. It then rotates the close button and
 * slides the rows up from the button at the same time. Rows start hidden and are revealed and
 * placed only during that animation.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using TeltaVia.Resources;
using TeltaVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObservableObjectTypeSelectPage : PopupPage
    {
        internal const double FabRotation = 225;
        internal const uint  AnimationDuration = 250;
        /// <summary>
        /// Read once from application resources when the type is first used, so these keys must
        /// exist by then.
        /// </summary>
        private static readonly double ItemButtonSize = (OnPlatform<double>)Application.Current.Resources["FabItemButtonSize"];
        private static readonly double ItemButtonRightMargin = (OnPlatform<double>)Application.Current.Resources["FabItemRightMargin"];

        /// <summary>
        /// BindingContext must already be this view model when the page appears, or the command
        /// lookups in OnAppearing fail.
        /// </summary>
        private ObservableObjectTypeSelectPageViewModel ViewModel => (ObservableObjectTypeSelectPageViewModel)BindingContext;

        public ObservableObjectTypeSelectPage()
        {
            InitializeComponent();
        }



        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Task.Delay(50);
            TypesLayout.Children.Add(CreateObjectTypeLayout("map", Strings.AddBeaconText, ViewModel.RouteToObjectNewCommand, "Beacon"));
            TypesLayout.Children.Add(CreateObjectTypeLayout("car", Strings.AddCarText, ViewModel.RouteToObjectNewCommand, "Car"));
            TypesLayout.Children.Add(CreateObjectTypeLayout("moto", Strings.AddMotoText, ViewModel.RouteToObjectNewCommand, "Moto"));
            // Both durations are 125 ms because integer division halves 250, so the rotation and
            // the slides finish together.
            var tasks = new List<Task> { CloseButton.RotateTo(FabRotation, AnimationDuration / 2, Easing.Linear) };
            // Rows stack upward: each target y drops by the row height plus 16, so rows 40 high
            // land at button Y minus 80, then minus 136.
            var y = CloseButton.Y - 24;
            for (int i = 1; i < TypesLayout.Children.Count; i++)
            {
                // Made visible before measuring, because Xamarin.Forms measures a hidden element
                // as zero size.
                TypesLayout.Children[i].IsVisible = true;
                var size = TypesLayout.Children[i].Measure(double.PositiveInfinity, double.PositiveInfinity).Request;
                // Lines the row up against the close button's X, shifted by the item margin.
                var x = CloseButton.X - size.Width + ItemButtonRightMargin;
                y -= size.Height + 16;
                TypesLayout.Children[i].TranslationX = x;
                // Each row starts at the button's Y and slides up to its slot.
                TypesLayout.Children[i].TranslationY = CloseButton.Y;
                tasks.Add(TypesLayout.Children[i].TranslateTo(x, y, AnimationDuration / 2, Easing.Linear));
            }

            await Task.WhenAll(tasks);
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning false leaves the back press unhandled by this page.
            return false;
        }

        private StackLayout CreateObjectTypeLayout(string icon, string text, ICommand command, string commandParameter)
        {
            var label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                Text = text,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 16,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["FontRegular"],
            };

            var layout = new StackLayout {Orientation = StackOrientation.Horizontal};
            layout.Children.Add(new UNFrame
            {
                Padding = new Thickness(12, 4, 4, 4),
                CornerRadius = 4f,
                HeightRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                HasShadow = true,
                Content = label
            });
            layout.Children.Add(new Image
            {
                HeightRequest = ItemButtonSize,
                WidthRequest = ItemButtonSize,
                Aspect = Aspect.AspectFit,
                Source = icon,
                VerticalOptions = LayoutOptions.Start
            });
            // Stays hidden until OnAppearing measures and places it.
            layout.IsVisible = false;
            layout.GestureRecognizers.Add(new TapGestureRecognizer { Command = command, CommandParameter = commandParameter });
            return layout;
        }
    }
}
