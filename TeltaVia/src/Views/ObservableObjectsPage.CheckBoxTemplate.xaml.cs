/*
 * Builds in code the item template stored under "ObjectOrDeviceTemplate", which shows each item's
 * Name beside a check box bound to its IsSelected flag and turns the name bold while the item is
 * selected.
 */
namespace TeltaVia.Views
{
    using Xamarin.Forms;

    using TeltaVia.Api;
    using TeltaVia.Services;
    using TeltaVia.Views.Common;
    using TeltaVia.ViewModels;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObservableObjectsPage : BaseContentPage<ObservableObjectsPageViewModel>
    {
        public ObservableObjectsPage()
        {
            InitializeComponent();
            LoadObjectTemplate();
        }

        private void LoadObjectTemplate()
        {
            // The factory runs once per item view created, so each item gets its own check box,
            // label and trigger.
            Resources["ObjectOrDeviceTemplate"] = new DataTemplate(() =>
            {
                var checkBox = new CheckBox();
                // TwoWay makes a tap on the box write back to IsSelected, not just display it.
                checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding
                {
                    Path = nameof(ObjectOrDeviceViewModel.IsSelected),
                    Mode = BindingMode.TwoWay
                });

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, new Binding
                {
                    Path = nameof(ObjectOrDeviceViewModel.Name)
                });

                // The trigger watches the same IsSelected flag; when it becomes false the label
                // drops back to its earlier font attributes.
                var selectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding(nameof(ObjectOrDeviceViewModel.IsSelected)),
                    Value = true
                };
                selectedTrigger.Setters.Add(new Setter
                {
                    Property = Label.FontAttributesProperty,
                    Value = FontAttributes.Bold
                });
                nameLabel.Triggers.Add(selectedTrigger);

                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { checkBox, nameLabel }
                };
                // Path "." binds to the item itself, so both child bindings resolve against that
                // item.
                layout.SetBinding(BindableObject.BindingContextProperty, new Binding
                {
                    Path = "."
                });

                return layout;
            });
        }
    }
}
