/*
 * Builds, in code, the list cell for one vehicle object: a header with a car image and caption, a
 * row of edit and delete buttons, and a thin separator. The buttons bind their command and enabled
 * state to the page's view model through the page itself, and pass the cell's own item as the
 * parameter. Styles, sizes and colours are looked up by key, first in page resources and then in
 * application resources.
 */
using TeltaVia.MarkupExtensions;
using TeltaVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
	public partial class ObservableObjectsPage : Common.BaseContentPage<ObservableObjectsPageViewModel>
	{
		private DataTemplate CreateObjectItemTemplate()
		{
			// The lambda builds a fresh view tree each time the template creates content, so no
			// controls are shared between cells.
			return new DataTemplate(() =>
			{
				var nameLabel = new Label
				{
					Style = FindResource<Style>("ObjectOrDeviceLabelStyle")
				};
				nameLabel.SetBinding(Label.TextProperty, nameof(ObjectOrDeviceViewModel.Name));

				var captionStack = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					Spacing = 0,
					VerticalOptions = LayoutOptions.Center,
					Children =
					{
						new Label
						{
							Text = "Транспортное средство",
							Style = FindResource<Style>("ObjectOrDeviceSecondaryLabelStyle")
						},
						nameLabel
					}
				};
				// Column 1 is the star column, so the caption takes the width the auto-sized image
				// in column 0 leaves.
				Grid.SetColumn(captionStack, 1);

				var headerGrid = new Grid
				{
					ColumnSpacing = 0,
					Margin = new Thickness(6, 6, 2, 0),
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Star }
					}
				};
				headerGrid.Children.Add(new Image
				{
					Source = "DefaultCarImage",
					WidthRequest = FindResource<double>("ObjectOrDeviceIconSize"),
					HeightRequest = FindResource<double>("ObjectOrDeviceIconSize")
				});
				headerGrid.Children.Add(captionStack);

				var editButton = CreateObjectButton("EditText", "EditIcon", "BindingContext.EditObjectCommand");
				var deleteButton = CreateObjectButton("DeleteText", "DeleteIcon", "BindingContext.DeleteObjectCommand");
				// Edit stays in auto column 0 and delete goes to auto column 2, so the empty star
				// column between them pushes the buttons to opposite edges.
				Grid.SetColumn(deleteButton, 2);

				var buttonsGrid = new Grid
				{
					ColumnSpacing = 0,
					Margin = new Thickness(6, 0, 2, 2),
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Auto }
					}
				};
				buttonsGrid.Children.Add(editButton);
				buttonsGrid.Children.Add(deleteButton);

				var separator = new BoxView
				{
					HeightRequest = 0.5,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = FindResource<Color>("ObjectOrDeviceSeparatorColor")
				};

				var root = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					Spacing = 0,
					BackgroundColor = FindResource<Color>("ObjectBackgroundColor"),
					Children = { headerGrid, buttonsGrid, separator }
				};

				return new ViewCell { View = root };
			});
		}

		private Button CreateObjectButton(string textKey, string icon, string commandPath)
		{
			var button = new Button
			{
				Text = (string)((IMarkupExtension)new ResourcesExtension { Text = textKey }).ProvideValue(null),
				ImageSource = icon,
				Style = FindResource<Style>("ObjectOrDeviceButtonStyle")
			};
			// The source is the page because the cell's BindingContext is the item, and the page's
			// BindingContext reaches the view model.
			button.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.HasInternetConnection", source: this));
			button.SetBinding(Button.CommandProperty, new Binding(commandPath, source: this));
			// "." is the cell's BindingContext, so the command receives the tapped row's item.
			button.SetBinding(Button.CommandParameterProperty, new Binding("."));
			return button;
		}

		private T FindResource<T>(string key)
		{
			// If neither dictionary has the key, the application indexer throws, and a value of
			// another type makes the cast throw.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return (T)value;
			return (T)Application.Current.Resources[key];
		}
	}
}
