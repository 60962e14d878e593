/*
 * Shows the bound view model's commands as a column of label-and-icon rows that fan out above a
 * close button. When the page appears, it waits briefly and resumes the view model. It then builds
 * one hidden row per non-null command and animates the close button's spin and the rows' slide at
 * the same time. Tapping a row runs ExecuteCommand, and long-pressing its label or icon runs
 * ExecuteLongClickCommand, each with that row's CommandViewModel as parameter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using TeltaVia.Essentials;
using TeltaVia.ViewModels.Commands;
using TeltaVia.ViewModels.State;
using TeltaVia.Views.Behaviors.EffectBehaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.State
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickAccessControlPage : PopupPage
    {
        private const string LongPressEffectName = "TeltaVia.LongPressEffect";

        /// <summary>
        /// Read once during static initialization, so Application.Current must already hold these
        /// resources before the page type is first used.
        /// </summary>
        private static readonly double FabItemButtonSize = (OnPlatform<double>)Application.Current.Resources["FabItemButtonSize"];
        private static readonly double FabItemRightMargin = (OnPlatform<double>)Application.Current.Resources["FabItemRightMargin"];

        internal const uint AnimationDuration = 400;
        /// <summary>
        /// Degrees the close button rotates to when the page appears, which is one full turn.
        /// </summary>
        internal const double FabRotation = 360.0;

        /// <summary>
        /// Throws InvalidCastException if BindingContext is another type; a null context makes the
        /// calls in OnAppearing fail.
        /// </summary>
        private QuickAccessControlPageViewModel ViewModel => (QuickAccessControlPageViewModel)BindingContext;

        public QuickAccessControlPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if(DeviceInfoExt.IsDeviceIPhoneXLike)
            {
                // Adds 34 units to the bottom margin on notched devices and keeps the other sides
                // unchanged.
                CloseButton.Margin = new Thickness(CloseButton.Margin.Left, CloseButton.Margin.Top, CloseButton.Margin.Right, CloseButton.Margin.Bottom + 34);
            }

            await Task.Delay(50);

            // Rows are built only after ResumeAsync completes, so they reflect the commands as
            // they stand after resuming.
            await ViewModel.ResumeAsync();

            foreach (CommandViewModel commandViewModel in ViewModel.Commands)
            {
                var commandLayout = CreateCommandLayout(commandViewModel);

                if (commandLayout != null)
                {
                    CommandsLayout.Children.Add(commandLayout);
                }
            }

            var taskCollection = new List<Task>
            {
                CloseButton.RotateTo(FabRotation, 200, Easing.Linear)
            };

            // Worked example: with CloseButton.Y = 500 and rows 40 high, the first row placed
            // lands at 500 - 24 - 56 = 420, and the next at 364.
            var yTranslation = CloseButton.Y - 24;

            // Starts at index 1, so the child at index 0 is neither moved nor made visible by this
            // loop.
            for (var i = 1; i < CommandsLayout.Children.Count; i++)
            {
                // Shifts the row left by its own width so its right side lines up near the close
                // button, offset by FabItemRightMargin.
                var x = CloseButton.X - CommandsLayout.Children[i].Width + FabItemRightMargin;

                yTranslation = yTranslation - (CommandsLayout.Children[i].Height + 16);

                CommandsLayout.Children[i].TranslationX = x;
                // Each row starts level with the close button and then slides upward to its
                // stacked position.
                CommandsLayout.Children[i].TranslationY = CloseButton.Y;
                CommandsLayout.Children[i].IsVisible = true;

                taskCollection.Add(CommandsLayout.Children[i].TranslateTo(x, yTranslation, 200, Easing.Linear));
            }

            // The 200 ms rotation and all the slides run concurrently.
            await Task.WhenAll(taskCollection);
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.CloseCommand.Execute(null);
            // Returning true consumes the hardware back press, so closing happens only through
            // CloseCommand.
            return true;
        }

        private StackLayout CreateCommandLayout(CommandViewModel commandViewModel)
        {
            // A null entry yields no row, and OnAppearing skips it.
            if (commandViewModel == null)
            {
                return null;
            }

            var label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                Text = commandViewModel.Name,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 13,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["FontMedium"]
            };

            // The effect is resolved by name, and both label and image get it so either one reacts
            // to a long press.
            label.Effects.Add(Effect.Resolve(LongPressEffectName));

            var image = new Image
            {
                HeightRequest = FabItemButtonSize,
                WidthRequest = FabItemButtonSize,
                Aspect = Aspect.AspectFit,
                Source = commandViewModel.FlatIcon,
                VerticalOptions = LayoutOptions.Start
            };

            image.Effects.Add(Effect.Resolve(LongPressEffectName));

            LongPressEffect.SetCommand(label, ViewModel.ExecuteLongClickCommand);
            LongPressEffect.SetTapCommand(label, ViewModel.ExecuteCommand);
            LongPressEffect.SetCommandParameter(label, commandViewModel);

            LongPressEffect.SetCommand(image, ViewModel.ExecuteLongClickCommand);
            LongPressEffect.SetTapCommand(image, ViewModel.ExecuteCommand);
            LongPressEffect.SetCommandParameter(image, commandViewModel);

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
            };

            stackLayout.Children.Add(new UNFrame
            {
                Padding = new Thickness(12, 4, 4, 4),
                CornerRadius = 4,
                HasShadow = true,
                HeightRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                Content = label
            });

            stackLayout.Children.Add(image);

            // Stays hidden until OnAppearing has positioned it.
            stackLayout.IsVisible = false;

            // A tap anywhere on the row also runs ExecuteCommand with this command.
            stackLayout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = ViewModel.ExecuteCommand,
                CommandParameter = commandViewModel
            });

            return stackLayout;
        }
    }
}
