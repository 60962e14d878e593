/*
 * Builds the alternate-authentication page in code: a bound message label, a row of four pin
 * indicator frames, a keypad grid and a login button, stacked vertically. Every control gets its
 * text, visibility or command through bindings to view-model names, so the page holds no input
 * logic itself. Two static helpers create each pin frame and digit button with its binding already
 * attached.
 */
using TeltaVia.ViewModels;
using TeltaVia.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    public partial class AltAuthPage: BaseContentPage<AltAuthPageViewModel>
    {
		private void __InitComponentRuntime() {
				var altAuthMessageLabel = new Label
				{
					HorizontalTextAlignment = TextAlignment.Center
				};
				altAuthMessageLabel.SetBinding(Label.TextProperty, "AltAuthMessage");

				// Each dot's visibility follows the view-model property of the same name, so the
				// view model shows or hides each dot.
				Pin0 = CreatePinFrame("Pin0");
				Pin1 = CreatePinFrame("Pin1");
				Pin2 = CreatePinFrame("Pin2");
				Pin3 = CreatePinFrame("Pin3");

				Pins = new Grid
				{
					HorizontalOptions = LayoutOptions.Center
				};
				Pins.Children.Add(Pin0, 0, 0);
				Pins.Children.Add(Pin1, 1, 0);
				Pins.Children.Add(Pin2, 2, 0);
				Pins.Children.Add(Pin3, 3, 0);

				var keypad = new Grid
				{
					HorizontalOptions = LayoutOptions.Center
				};
				for (var digit = 1; digit <= 9; digit++)
				{
					// Digits fill rows left to right. For 5, the column is (5-1)%3=1 and the row
					// is (5-1)/3=1, which is the centre cell, so 1–9 fill rows 0–2 and leave row 3
					// for the bottom buttons.
					keypad.Children.Add(CreateDigitButton(digit.ToString()), (digit - 1) % 3, (digit - 1) / 3);
				}

				var btnFingerprint = new Button { Text = "Fingerprint" };
				btnFingerprint.SetBinding(Button.CommandProperty, "CheckFingerprintCommand");
				btnFingerprint.SetBinding(VisualElement.IsVisibleProperty, "IsFingerprintAvailable");
				keypad.Children.Add(btnFingerprint, 0, 3);

				// This shares cell (0,3) and the command with the fingerprint button, but its
				// visibility is bound to a separate flag.
				var btnFace = new Button { Text = "Face" };
				btnFace.SetBinding(Button.CommandProperty, "CheckFingerprintCommand");
				btnFace.SetBinding(VisualElement.IsVisibleProperty, "IsFaceAvailable");
				keypad.Children.Add(btnFace, 0, 3);

				keypad.Children.Add(CreateDigitButton("0"), 1, 3);

				var btnDel = new Button { Text = "Del" };
				btnDel.SetBinding(Button.CommandProperty, "ErasePinCommand");
				keypad.Children.Add(btnDel, 2, 3);

				var btnAlt = new Button { Text = "Login" };
				btnAlt.SetBinding(Button.CommandProperty, "GoToLoginPageCommand");

				Content = new StackLayout
				{
					Children =
					{
						altAuthMessageLabel,
						Pins,
						keypad,
						btnAlt
					}
				};
		}

		private static Frame CreatePinFrame(string pinProperty) {
				var frame = new Frame
				{
					WidthRequest = 16,
					HeightRequest = 16,
					CornerRadius = 8,
					Padding = 0,
					HasShadow = false
				};
				frame.SetBinding(VisualElement.IsVisibleProperty, pinProperty);
				return frame;
		}

		private static Button CreateDigitButton(string digit) {
				var button = new Button
				{
					Text = digit,
					CommandParameter = digit
				};
				// Every digit button runs the same command and passes its own digit text as the
				// parameter.
				button.SetBinding(Button.CommandProperty, "TapPinCommand");
				return button;
		}
    }
}
