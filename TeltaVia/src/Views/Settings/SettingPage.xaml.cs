/*
 * Builds the settings page entirely in code. It registers grid and warning styles and one
 * DataTemplate per cell kind as page resources, and hands the parameter templates to a selector.
 * It then lays out a warning banner above a pull-to-refresh settings view with node, parameter and
 * timer sections, all bound by property name to the view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TeltaVia.ViewModels.Settings;

using TeltaVia.Models.Settings;
using TeltaVia.Views.Common;
using TeltaVia.Services.Commands;
using TeltaVia.MarkupExtensions;
using AiForms.Renderers;

namespace TeltaVia.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingPage : BaseContentPage<SettingPageViewModel>
    {
        /// <summary>
        /// Self-reference so bindings or templates can reach the page; it is set only when
        /// InitializeComponent runs.
        /// </summary>
        private SettingPage Page;

        public SettingPage()
        {
            // Runs the hand-built InitializeComponent below, which sets Page and Resources; the
            // template loaders rely on it.
            InitializeComponent();
        }

        // Cell templates for the resources below; their bodies are in the other SettingPage.*.xaml.cs files.
        private object LoadSettingsNodeTemplate() => CreateSettingsNodeTemplate().CreateContent();

        /// <summary>
        /// Each loader runs when its DataTemplate makes a cell.
        /// </summary>
        private object LoadCheckBoxCellTemplate() => CreateBoolParameterCell();

        /// <summary>
        /// The range builder gets this page, so page resources are searched first.
        /// </summary>
        private object LoadRangeCellTemplate() => new RangeCellBuilder { parentValues = new object[] { this } }.LoadDataTemplate();

        private object LoadListCellTemplate() => CreateListCellTemplate().CreateContent();

        private object LoadBitmaskCellTemplate() => CreatePickerCellTemplate().CreateContent();

        private object LoadTextCellTemplate() => CreateEntryCellTemplate().CreateContent();

        private object LoadPhoneCellTemplate() => CreatePhoneParameterTemplate().CreateContent();

        private object LoadEmailCellTemplate() => CreateEmailParameterTemplate().CreateContent();

        private object LoadSettingsSectionTemplate() => CreateSectionTemplate().CreateContent();

        private object LoadSettingsTimerTemplate() => CreateTimerCellTemplate().CreateContent();

        private sealed partial class RangeCellBuilder
        {
            /// <summary>
            /// Elements whose resources the range cell searches before the application's.
            /// </summary>
            internal object[] parentValues;
        }

        /// <summary>
        /// Builds the page in code; resources must exist before the selector and sections reference
        /// the templates.
        /// </summary>
        private void InitializeComponent()
        {
            Page = this;

            var resources = new ResourceDictionary();

            var gridStyle = new Style(typeof(Grid));
            gridStyle.Setters.Add(new Setter { Property = Grid.RowSpacingProperty, Value = 0d });
            gridStyle.Setters.Add(new Setter { Property = Grid.ColumnSpacingProperty, Value = 0d });
            resources.Add(gridStyle);

            var warningMessageContainerStyle = new Style(typeof(Grid));
            warningMessageContainerStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#FFF0E68C") });
            resources.Add("WarningMessageContainer", warningMessageContainerStyle);

            var warningMessageLabelStyle = new Style(typeof(Label));
            warningMessageLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            warningMessageLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            warningMessageLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = Application.Current.Resources["FontRegular"] });
            warningMessageLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 12d });
            warningMessageLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(20d, 4d, 4d, 4d) });
            resources.Add("WarningMessageLabel", warningMessageLabelStyle);

            var settingsNodeDataTemplate = new DataTemplate(LoadSettingsNodeTemplate);
            resources.Add("SettingsNodeDataTemplate", settingsNodeDataTemplate);
            var checkBoxCellTemplate = new DataTemplate(LoadCheckBoxCellTemplate);
            resources.Add("CheckBoxCellTemplate", checkBoxCellTemplate);
            var rangeCellTemplate = new DataTemplate(LoadRangeCellTemplate);
            resources.Add("RangeCellTemplate", rangeCellTemplate);
            var listCellTemplate = new DataTemplate(LoadListCellTemplate);
            resources.Add("ListCellTemplate", listCellTemplate);
            var bitmaskCellTemplate = new DataTemplate(LoadBitmaskCellTemplate);
            resources.Add("BitmaskCellTemplate", bitmaskCellTemplate);
            var textCellTemplate = new DataTemplate(LoadTextCellTemplate);
            resources.Add("TextCellTemplate", textCellTemplate);
            var phoneCellTemplate = new DataTemplate(LoadPhoneCellTemplate);
            resources.Add("PhoneCellTemplate", phoneCellTemplate);
            var emailCellTemplate = new DataTemplate(LoadEmailCellTemplate);
            resources.Add("EmailCellTemplate", emailCellTemplate);

            var cellTemplateSelector = new SettingsCellTemplateSelector
            {
                CheckBoxCellTemplate = checkBoxCellTemplate,
                RangeCellTemplate = rangeCellTemplate,
                ListCellTemplate = listCellTemplate,
                BitmaskCellTemplate = bitmaskCellTemplate,
                TextCellTemplate = textCellTemplate,
                PhoneCellTemplate = phoneCellTemplate,
                EmailCellTemplate = emailCellTemplate
            };
            resources.Add("SettingsCellTemplateSelector", cellTemplateSelector);

            var settingsSectionDataTemplate = new DataTemplate(LoadSettingsSectionTemplate);
            resources.Add("SettingsSectionDataTemplate", settingsSectionDataTemplate);
            var settingsTimerDataTemplate = new DataTemplate(LoadSettingsTimerTemplate);
            resources.Add("SettingsTimerDataTemplate", settingsTimerDataTemplate);

            Resources = resources;

            var saveToolbarItem = new ToolbarItem { IconImageSource = "ConfirmIcon" };
            saveToolbarItem.SetBinding(MenuItem.CommandProperty, "SaveSettingsCommand");
            ToolbarItems.Add(saveToolbarItem);

            var layoutGrid = new Grid();
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var warningGrid = new Grid { Style = warningMessageContainerStyle };
            warningGrid.SetBinding(VisualElement.IsVisibleProperty, "HasWarningMessage");
            var warningLabel = new Label { Style = warningMessageLabelStyle };
            warningLabel.SetBinding(Label.TextProperty, "WarningMessage");
            warningGrid.Children.Add(warningLabel);
            layoutGrid.Children.Add(warningGrid);

            var refreshView = new RefreshView();
            Grid.SetRow(refreshView, 1);
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshViewCommand");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshViewLoading");

            var settingsView = new SettingsView
            {
                ItemTemplate = settingsSectionDataTemplate,
                HasUnevenRows = true,
                UseDescriptionAsValue = true
            };
            settingsView.SetBinding(SettingsView.ItemsSourceProperty, "SettingsSections");
            var invertedBoolConverter = (IValueConverter)Application.Current.Resources["InvertedBoolConverter"];
            settingsView.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsRefreshViewLoading", converter: invertedBoolConverter));

            var nodesSection = new Section
            {
                ItemTemplate = settingsNodeDataTemplate,
                HeaderHeight = 1d
            };
            nodesSection.SetBinding(Section.IsVisibleProperty, "IsSettingsNodesVisible");
            nodesSection.SetBinding(Section.ItemsSourceProperty, "SettingsNodes");
            settingsView.Root.Add(nodesSection);

            var parametersSection = new Section { ItemTemplate = cellTemplateSelector };
            parametersSection.SetBinding(Section.IsVisibleProperty, "IsDefaultSectionParametersVisible");
            parametersSection.SetBinding(TableSectionBase.TitleProperty, "Title");
            parametersSection.SetBinding(Section.ItemsSourceProperty, "DefaultSectionParameters");
            settingsView.Root.Add(parametersSection);

            var timersSection = new Section
            {
                Title = (string)((IMarkupExtension)new ResourcesExtension { Text = "TimerTitle" }).ProvideValue(null),
                ItemTemplate = settingsTimerDataTemplate
            };
            timersSection.SetBinding(Section.IsVisibleProperty, "IsTimersVisible");
            timersSection.SetBinding(Section.ItemsSourceProperty, "SettingsTimers");

            var addTimerCell = new CommandCell
            {
                Title = (string)((IMarkupExtension)new ResourcesExtension { Text = "AddTimerText" }).ProvideValue(null),
                IconSource = "settings_3",
                IconSize = new Size(24d, 24d),
                IconRadius = 0d,
                IgnoreUseDescriptionAsValue = true
            };
            addTimerCell.SetBinding(CommandCell.CommandProperty, "AddTimerCommand");
            timersSection.Add(addTimerCell);
            settingsView.Root.Add(timersSection);

            refreshView.Content = settingsView;
            layoutGrid.Children.Add(refreshView);

            Content = layoutGrid;
        }
    }
}
