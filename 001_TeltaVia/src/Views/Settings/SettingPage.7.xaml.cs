using AiForms.Renderers;
using Autofac;
using TeltaVia.Managers;
using TeltaVia.Models.Settings;
using TeltaVia.ViewModels.Settings;
using TeltaVia.Views.Common;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingPage : BaseContentPage<SettingPageViewModel>
    {
        /// <summary>
        /// Builds the choice lists for the two pickers. The order of the Add calls is the order
        /// shown: distances from 1 km down to 0.2 km, then zoom levels from 10 up to 22.
        /// </summary>
        public SettingPage()
        {
            // This must run first: the named lists ListValues1 and ListValues2 are assigned from
            // the XAML here and would be null before it.
            InitializeComponent();

            
            
            // Item 1
            ListValues1.Add(new SettingsListItem()
            {
                Value=DistributionSettings.DISTANCE_INVOLVED_1_POINT_KILOMETER,
                View = ListValues1,
                Item=new SettingsParameter(){Name= DistributionSettings.DISTANCE_INVOLVED_1_POINT_KILOMETER }
            });
            
            // Every entry uses the same constant as both Value and Item.Name, and points View back
            // at the list that holds it. New entries should follow the same pattern.
            ListValues1.Add(new SettingsListItem()
            {
                Value=DistributionSettings.DISTANCE_INVOLVED_0_POINT_9_KILOMETER,
                View = ListValues1,
                Item=new SettingsParameter(){Name= DistributionSettings.DISTANCE_INVOLVED_0_POINT_9_KILOMETER }
            });
            
            ListValues1.Add(new SettingsListItem()
            {
                Value=DistributionSettings.DISTANCE_INVOLVED_0_POINT_8_KILOMETER,
                View = ListValues1,
                Item=new SettingsParameter(){Name= DistributionSettings.DISTANCE_INVOLVED_0_POINT_8_KILOMETER }
            });
            
            ListValues1.Add(new SettingsListItem()
            {
                Value=DistributionSettings.DISTANCE_INVOLVED_0_POINT_7_KILOMETER,
                View = ListValues1,
                Item=new SettingsParameter(){Name= DistributionSettings.DISTANCE_INVOLVED_0_POINT_7_KILOMETER }
            });
            
            ListValues1.Add(new SettingsListItem()
            {
                Value=DistributionSettings.DISTANCE_INVOLVED_0_POINT_6_KILOMETER,
                View = ListValues1,
                Item=new SettingsParameter(){Name= DistributionSettings.DISTANCE_INVOLVED_0_POINT_6_KILOMETER }
            });
            
            ListValues1.Add(new SettingsListItem()
            {
                Value=DistributionSettings.DISTANCE_INVOLVED_0_POINT_5_KILOMETER,
                View = ListValues1,
                Item=new SettingsParameter(){Name= DistributionSettings.DISTANCE_INVOLVED_0_POINT_5_KILOMETER }
            });
            
            ListValues1.Add(new SettingsListItem()
            {
                Value=DistributionSettings.DISTANCE_INVOLVED_0_POINT_4_KILOMETER,
                View = ListValues1,
                Item=new SettingsParameter(){Name= DistributionSettings.DISTANCE_INVOLVED_0_POINT_4_KILOMETER }
            });
            
            ListValues1.Add(new SettingsListItem()
            {
                Value=DistributionSettings.DISTANCE_INVOLVED_0_POINT_3_KILOMETER,
                View = ListValues1,
                Item=new SettingsParameter(){Name= DistributionSettings.DISTANCE_INVOLVED_0_POINT_3_KILOMETER }
            });
           
            
            ListValues1.Add(new SettingsListItem()
            {
                Value=DistributionSettings.DISTANCE_INVOLVED_0_POINT_2_KILOMETER,
                View = ListValues1,
                Item=new SettingsParameter(){Name= DistributionSettings.DISTANCE_INVOLVED_0_POINT_2_KILOMETER }
            });

            
            // Item 2
             ListValues2.Add(new SettingsListItem()
            {
                Value=MapSettings.ZOOM_10,
                View = ListValues2,
                Item=new SettingsParameter(){Name= MapSettings.ZOOM_10 }
            });
            
            // Zoom entries go into ListValues2 and reference that list, not ListValues1.
            ListValues2.Add(new SettingsListItem()
            {
                Value=MapSettings.ZOOM_11,
                View = ListValues2,
                Item=new SettingsParameter(){Name= MapSettings.ZOOM_11 }
            });
            
            ListValues2.Add(new SettingsListItem()
            {
                Value=MapSettings.ZOOM_12,
                View = ListValues2,
                Item=new SettingsParameter(){Name= MapSettings.ZOOM_12 }
            });
            
            ListValues2.Add(new SettingsListItem()
            {
                Value=MapSettings.ZOOM_13,
                View = ListValues2,
                Item=new SettingsParameter(){Name= MapSettings.ZOOM_13 }
            });
            
            ListValues2.Add(new SettingsListItem()
            {
                Value=MapSettings.ZOOM_14,
                View = ListValues2,
                Item=new SettingsParameter(){Name= MapSettings.ZOOM_14 }
            });
            
            ListValues2.Add(new SettingsListItem()
            {
                Value=MapSettings.ZOOM_15,
                View = ListValues2,
                Item=new SettingsParameter(){Name= MapSettings.ZOOM_15 }
            });

            ListValues2.Add(new SettingsListItem()
            {
                Value= MapSettings.ZOOM_16,
                View = ListValues2,
                Item=new SettingsParameter(){Name= MapSettings.ZOOM_16 }
            });
            
            ListValues2.Add(new SettingsListItem()
            {
                Value=MapSettings.ZOOM_17,
                View = ListValues2,
                Item=new SettingsParameter(){Name= MapSettings.ZOOM_17 }
            });

            ListValues2.Add(new SettingsListItem()
            {
                Value=MapSettings.ZOOM_18,
                View = ListValues2,
                Item=new SettingsParameter(){Name= MapSettings.ZOOM_18 }
            });
            
            ListValues2.Add(new SettingsListItem()
            {
                Value=MapSettings.ZOOM_19,
                View = ListValues2,
                Item=new SettingsParameter(){Name= MapSettings.ZOOM_19 }
            });

            ListValues2.Add(new SettingsListItem()
            {
                Value=MapSettings.ZOOM_20,
                View = ListValues2,
                Item=new SettingsParameter(){Name= MapSettings.ZOOM_20 }
            });
            
            ListValues2.Add(new SettingsListItem()
            {
                Value=MapSettings.ZOOM_21,
                View = ListValues2,
                Item=new SettingsParameter(){Name= MapSettings.ZOOM_21 }
            });
            
            ListValues2.Add(new SettingsListItem()
            {
                Value=MapSettings.ZOOM_22,
                View = ListValues2,
                Item=new SettingsParameter(){Name= MapSettings.ZOOM_22 }
            });
        }

        /// <summary>
        /// Returns a template that builds a new picker cell for each setting. The cell's properties
        /// are resolved against that setting's Name, Description, ListValues, SelectedListValues
        /// and IsEnabled.
        /// </summary>
        private DataTemplate CreatePickerCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var pickerCell = new PickerCell();
                // The same Name is used for the row title and for the title of the page where the
                // value is picked.
                pickerCell.SetBinding(CellBase.TitleProperty, "Name");
                pickerCell.SetBinding(PickerCell.PageTitleProperty, "Name");
                pickerCell.SetBinding(CellBase.DescriptionProperty, "Description");
                // The choices and the current selection both come from the setting itself, so each
                // row keeps its own list of values.
                pickerCell.SetBinding(PickerCell.ItemsSourceProperty, "ListValues");
                pickerCell.SetBinding(PickerCell.SelectedItemsProperty, "SelectedListValues");
                pickerCell.SetBinding(Cell.IsEnabledProperty, "IsEnabled");
                // The source is the page, so the command is read from the page's view model rather
                // than from the row's own binding context, which is the setting parameter.
                // Rebinding to the row would lose the command.
                pickerCell.SetBinding(PickerCell.SelectedCommandProperty, new Binding("BindingContext.SelectedCommand", source: this));
                // Each choice is shown by its Name property, so every item in ListValues needs a
                // Name.
                pickerCell.SetValue(PickerCell.DisplayMemberProperty, "Name");
                // The handler is attached to every cell the template creates, so it runs for a tap
                // on any picker row.
                pickerCell.Tapped += PickerCell_OnTapped;
                return pickerCell;
            });
        }

        /// <summary>
        /// Returns a template that builds a free-text row. Its value is bound to StringValue on the
        /// setting.
        /// </summary>
        private DataTemplate CreateEntryCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var entryCell = new AiForms.Renderers.EntryCell();
                entryCell.SetBinding(CellBase.TitleProperty, "Name");
                entryCell.SetBinding(CellBase.DescriptionProperty, "Description");
                entryCell.SetBinding(AiForms.Renderers.EntryCell.ValueTextProperty, "StringValue");
                // This is set once as a fixed value, not bound, so every text row uses the plain
                // text keyboard.
                entryCell.SetValue(AiForms.Renderers.EntryCell.KeyboardProperty, Keyboard.Text);
                return entryCell;
            });
        }

        /// <summary>
        /// Runs for each tapped picker row. It passes the cell's current SelectedItem to
        /// SelectedValue.
        /// </summary>
        public async void PickerCell_OnTapped(object sender, System.EventArgs e)
        {
            var pickerCell = sender as PickerCell;
            pickerCell.SelectedValue( pickerCell.SelectedItem);
        }
    }
}
