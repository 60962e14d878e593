/*
 * Builds the driving-score page in code, with styles, toolbar commands, bound labels, icons and a
 * risk grid, all inside a pull-to-refresh view tied to UpdateCommand.
 */
using System.CodeDom.Compiler;
using Microcharts;
using MonkeyCache;
using Rg.Plugins.Popup.Services;
using TeltaVia.MarkupExtensions;
using TeltaVia.ViewModels.DrivingScore;
using TeltaVia.Views.Common;
using TeltaVia.Views.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.DrivingScore;

public partial class DrivingScorePage : BaseContentPage<DrivingScorePageViewModel>
{
    /// <summary>
    /// Binding paths are plain strings resolved against the BindingContext at runtime, so renaming
    /// a view model property breaks its binding without a compile error.
    /// </summary>
    private void InitializeComponent()
    {
        // Application fonts and sizes are OnPlatform values; they are read for the current platform.
        object FromResources(string key) => Application.Current.Resources[key] switch { OnPlatform<string> font => (string)font, OnPlatform<double> size => (double)size, var value => value };

        var labelStyle = new Style(typeof(Label));
        labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = FromResources("FontSizeMedium") });
        labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
        labelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = FromResources("FontRegular") });

        var roundedButtonStyle = new Style(typeof(Button));
        roundedButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FromResources("LoginAsDemoButtonColor") });
        roundedButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
        roundedButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = FromResources("FontSizeSmall") });
        roundedButtonStyle.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = FromResources("FontRegular") });
        roundedButtonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 25 });
        roundedButtonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 50d });
        roundedButtonStyle.Setters.Add(new Setter { Property = Button.PaddingProperty, Value = new Thickness(0) });

        Resources = new ResourceDictionary
        {
            { "DrivingScoreLabelStyle", labelStyle },
            { "RoundedButtonStyle", roundedButtonStyle }
        };

        PageTitle = (string)((IMarkupExtension)new ResourcesExtension { Text = "DrivingScoreTitle" }).ProvideValue(null);

        FontImageSource MenuIcon(string glyphKey) => new FontImageSource
        {
            FontFamily = (string)FromResources("MaterialFontFamily"),
            Glyph = (string)FromResources(glyphKey),
            Color = (Color)FromResources("MenuItemColor")
        };

        var referenceItem = new ToolbarItem { IconImageSource = MenuIcon("IconHelpCircleOutline") };
        referenceItem.SetBinding(MenuItem.CommandProperty, "ReferenceCommand");
        ToolbarItems.Add(referenceItem);

        var updateItem = new ToolbarItem { IconImageSource = MenuIcon("IconRefresh") };
        updateItem.SetBinding(MenuItem.CommandProperty, "UpdateCommand");
        ToolbarItems.Add(updateItem);

        Image BoundIcon(string glyphKey, string colorPath)
        {
            var source = new FontImageSource
            {
                FontFamily = (string)FromResources("MaterialFontFamily"),
                Glyph = (string)FromResources(glyphKey)
            };
            source.SetBinding(FontImageSource.ColorProperty, colorPath);
            return new Image { Source = source };
        }

        var content = new StackLayout
        {
            Margin = new Thickness(10, 0, 10, 15),
            Spacing = 0
        };

        content.Children.Add(new Label
        {
            Text = "Качество вождения (доступная телематика)",
            FontSize = (double)FromResources("FontSizeMedium"),
            FontFamily = (string)FromResources("FontRegular"),
            TextColor = Color.Black,
            Margin = new Thickness(4, 14, 4, 0),
            HorizontalOptions = LayoutOptions.CenterAndExpand
        });

        var dateLabel = new Label
        {
            FontSize = (double)FromResources("FontSizeMedium"),
            FontFamily = (string)FromResources("FontRegular"),
            TextColor = Color.Black,
            Margin = new Thickness(4, 10, 4, 0),
            HorizontalOptions = LayoutOptions.CenterAndExpand
        };
        dateLabel.SetBinding(Label.TextProperty, "DateDrivingScore", stringFormat: "{0:dd MMMM yyyy}");
        content.Children.Add(dateLabel);

        content.Children.Add(new Label
        {
            Text = "Оценка за текущий день:",
            FontSize = (double)FromResources("FontSizeMedium"),
            FontFamily = (string)FromResources("FontRegular"),
            TextColor = Color.Black,
            Margin = new Thickness(10, 10, 0, 0)
        });

        var scoreLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Margin = new Thickness(15, 5)
        };
        scoreLayout.Children.Add(BoundIcon("IconStar", "ScoreProgressBarColor"));
        var scoreLabel = new Label
        {
            Style = labelStyle,
            VerticalOptions = LayoutOptions.Center
        };
        scoreLabel.SetBinding(Label.TextProperty, "Score");
        scoreLayout.Children.Add(scoreLabel);
        content.Children.Add(scoreLayout);

        var scoreBar = new ProgressBar { Margin = new Thickness(10, 0) };
        scoreBar.SetBinding(ProgressBar.ProgressProperty, "ScoreBar");
        scoreBar.SetBinding(ProgressBar.ProgressColorProperty, "ScoreProgressBarColor");
        content.Children.Add(scoreBar);

        content.Children.Add(new Label
        {
            Text = "Риски: ",
            FontSize = (double)FromResources("FontSizeMedium"),
            FontFamily = (string)FromResources("FontRegular"),
            TextColor = Color.Black,
            Margin = new Thickness(10, 10, 0, 0)
        });

        var risksGrid = new Grid
        {
            Margin = new Thickness(10, 10),
            HorizontalOptions = LayoutOptions.CenterAndExpand
        };
        risksGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        risksGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        risksGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        risksGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        risksGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        risksGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        void AddRisk(int column, string glyphKey, string valuePath, string colorPath)
        {
            risksGrid.Children.Add(BoundIcon(glyphKey, colorPath), column, 0);
            var valueLabel = new Label
            {
                Style = labelStyle,
                HorizontalOptions = LayoutOptions.Center
            };
            valueLabel.SetBinding(Label.TextProperty, valuePath);
            valueLabel.SetBinding(Label.TextColorProperty, colorPath);
            risksGrid.Children.Add(valueLabel, column, 1);
        }

        AddRisk(0, "IconSpeedometer", "Speed", "SpeedIconColor");
        AddRisk(1, "IconRocket", "Accelerations", "AccelerationsIconColor");
        AddRisk(2, "IconCarBrakeAlert", "Brakes", "BrakesIconColor");
        AddRisk(3, "IconSteering", "Turns", "TurnsIconColor");
        content.Children.Add(risksGrid);

        var ratingLayout = new StackLayout { Margin = new Thickness(10, 10) };
        ratingLayout.Children.Add(new Label
        {
            Text = "Общее место в рейтинге",
            Style = labelStyle,
            FontSize = (double)FromResources("FontSizeMedium")
        });
        var positionLabel = new Label
        {
            Style = labelStyle,
            FontSize = (double)FromResources("FontSizeLarge")
        };
        positionLabel.SetBinding(Label.TextProperty, "Position");
        ratingLayout.Children.Add(positionLabel);
        var userCountLabel = new Label
        {
            Style = labelStyle,
            Margin = new Thickness(4, 0, 0, 0)
        };
        userCountLabel.SetBinding(Label.TextProperty, "UserCount");
        ratingLayout.Children.Add(userCountLabel);
        content.Children.Add(ratingLayout);

        var historyButton = new Button
        {
            Text = "Просмотреть историю оценок за период",
            VerticalOptions = LayoutOptions.EndAndExpand,
            Style = roundedButtonStyle
        };
        historyButton.SetBinding(Button.CommandProperty, "OpenHistoryCommand");
        content.Children.Add(historyButton);

        var refreshView = new RefreshView { Content = content };
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsLoading");
        refreshView.SetBinding(RefreshView.CommandProperty, "UpdateCommand");

        Content = refreshView;
    }
}
