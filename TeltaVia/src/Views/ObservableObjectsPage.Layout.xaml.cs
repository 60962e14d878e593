/*
 * Builds the page's resources and layout in code: a styled, template-selected, pull-to-refresh
 * list under a floating add image.
 */
using TeltaVia.MarkupExtensions;
using TeltaVia.ViewModels;
using TeltaVia.Views.Common;
using TeltaVia.Views.ObservableObjects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    public partial class ObservableObjectsPage : BaseContentPage<ObservableObjectsPageViewModel>
    {
        /// <summary>
        /// Reads several keys from application resources, including the casts of OpenFabSize to
        /// double and OpenFabMargin to Thickness, so those entries must already exist with those
        /// types.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            var appResources = Application.Current.Resources;

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = appResources["FontSizeSmall"] });
            labelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = appResources["FontRegular"] });
            labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            labelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(6, 0, 0, 0) });
            resources.Add("ObjectOrDeviceLabelStyle", labelStyle);

            var buttonStyle = new Style(typeof(Button));
            buttonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            buttonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = appResources["SecondColor"] });
            buttonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = appResources["FontSizeMicro"] });
            buttonStyle.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = appResources["FontRegular"] });
            buttonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            resources.Add("ObjectOrDeviceButtonStyle", buttonStyle);

            resources.Add("ObjectOrDeviceIconSize", 48d);
            resources.Add("DeviceMargin", new Thickness(32, 2, 2, 2));

            var pageBackgroundColor = Color.FromRgb(239, 239, 244);
            var secondaryTextColor = Color.FromRgb(142, 142, 147);
            resources.Add("ObjectOrDevicePageBackgroundColor", pageBackgroundColor);
            resources.Add("ObjectOrDeviceSeparatorColor", Color.FromRgb(200, 199, 204));
            resources.Add("ObjectBackgroundColor", Color.FromRgb(239, 239, 244));
            resources.Add("ObjectOrDeviceSecondaryTextColor", secondaryTextColor);

            var secondaryLabelStyle = new Style(typeof(Label)) { BasedOn = labelStyle };
            secondaryLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = secondaryTextColor });
            secondaryLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = appResources["FontSizeMicro"] });
            resources.Add("ObjectOrDeviceSecondaryLabelStyle", secondaryLabelStyle);

            var objectDataTemplate = new DataTemplate(LoadObjectDataTemplate);
            resources.Add("ObjectDataTemplate", objectDataTemplate);
            var deviceDataTemplate = new DataTemplate(LoadDeviceDataTemplate);
            resources.Add("DeviceDataTemplate", deviceDataTemplate);
            var beaconDataTemplate = new DataTemplate(LoadBeaconDataTemplate);
            resources.Add("BeaconDataTemplate", beaconDataTemplate);

            var templateSelector = new ObservableObjectsTemplateSelector
            {
                ObjectDataTemplate = objectDataTemplate,
                DeviceDataTemplate = deviceDataTemplate,
                BeaconDataTemplate = beaconDataTemplate
            };
            resources.Add("ObservableObjectsTemplateSelector", templateSelector);

            This = this;
            Resources = resources;
            PageTitle = (string)((IMarkupExtension)new ResourcesExtension { Text = "ObservableObjectsPageTitle" }).ProvideValue(null);

            var layout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = pageBackgroundColor
            };

            var listView = new UNListView();
            AbsoluteLayout.SetLayoutFlags(listView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(listView, new Rectangle(0, 0, 1, 1));
            listView.SetBinding(ListView.ItemsSourceProperty, "ObjectOrDevices");
            listView.ItemTemplate = templateSelector;
            listView.SetBinding(ListView.RefreshCommandProperty, "RefreshObjectsCommand");
            listView.SetBinding(UNListView.ClickItemCommandProperty, "SelectDeviceCommand");
            listView.SetBinding(ListView.IsRefreshingProperty, "IsLoading");
            listView.HasUnevenRows = true;
            listView.RowHeight = -1;
            listView.IsPullToRefreshEnabled = true;
            listView.SeparatorVisibility = SeparatorVisibility.None;
            layout.Children.Add(listView);

            var openButton = new Image();
            openButton.SetBinding(VisualElement.IsVisibleProperty, "HasInternetConnection");
            AbsoluteLayout.SetLayoutFlags(openButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(openButton, new Rectangle(1, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            openButton.HeightRequest = (double)appResources["OpenFabSize"];
            openButton.WidthRequest = (double)appResources["OpenFabSize"];
            openButton.Margin = (Thickness)appResources["OpenFabMargin"];
            openButton.Source = ImageSource.FromFile("plus");
            openButton.Aspect = Aspect.AspectFit;
            var openTap = new TapGestureRecognizer();
            openTap.Tapped += OnOpenClicked;
            openButton.GestureRecognizers.Add(openTap);
            layout.Children.Add(openButton);
            OpenButton = openButton;

            Content = layout;
        }
    }
}
