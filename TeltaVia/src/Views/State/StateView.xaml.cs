/*
 * Code-behind for the state page: it passes button taps to view-model commands and pages a
 * horizontal parameter strip by whole items. The arrow handlers take the item width from the first
 * child and add the layout spacing, so they assume all items have the same width.
 */
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TeltaVia.Services.Commands;
using TeltaVia.Views.Common;
using TeltaVia.ViewModels.State;
using Math = System.Math;

namespace TeltaVia.Views.State
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StateView : BaseContentPage<StatePageViewModel>
    {
        /// <summary>
        /// Tolerance for float comparisons. It is also taken off the item pitch, so an offset just
        /// below an item boundary still counts as on it.
        /// </summary>
        private const double Epsilon = 1e-08;

        private readonly QuickAccessControlPage _page;

        public StateView()
        {
            InitializeComponent();
            // The parameter row is built in code (CreateParameterStateTemplate); the list needs it
            // before its ItemsSource binding fills it.
            ParametersListView.ItemTemplate = CreateParameterStateTemplate();
            // Every tap handler checks that _page is non-null. The field is readonly and is set
            // only here.
            _page = new QuickAccessControlPage();
        }

        private async void OnOpenClicked(object sender, EventArgs e)
        {
            if (_page != null)
            {
                AsyncCommand command = ViewModel?.RouteQuickAccessControlCommand;
                if (command != null)
                    await command.ExecuteAsync(null, CancellationToken.None);
            }
        }

        private void OnNextDeviceClicked(object sender, EventArgs e)
        {
            if (_page != null)
                ViewModel?.SwitchToNextDevice?.Execute(null);
        }

        private void ConnectBleClicked(object sender, EventArgs e)
        {
            if (_page != null)
                ViewModel?.ConnectBleCommand?.Execute(null);
        }

        private async void OnLeftArrowClicked(object sender, EventArgs e)
        {
            if (!(ParametersListView.Content is StackLayout stackLayout)) 
                return;
            double spacing = stackLayout.Spacing;
            var children = stackLayout.Children;
            if (children == null || children.Count == 0) 
                return;
            var itemWidth = children[0].Width;
            var scrollPoint = ParametersListView.ScrollX;
            // Already at the left end, so nothing happens.
            if (Math.Abs(scrollPoint) < Epsilon) 
                return;
            // mod is how far into the current item the strip is scrolled. For example, with width
            // 100, spacing 10 and ScrollX 250, mod is about 30.
            double mod = scrollPoint % (itemWidth + spacing - Epsilon);
            // With those numbers the destination is 250 − 140 = 110, which is the boundary one
            // item back. The next line clamps negative results to 0.
            double destination = scrollPoint - (itemWidth + spacing + mod);
            destination = destination < 0 ? 0 : destination;
            await ParametersListView.ScrollToAsync(destination, 0, true);
        }

        private async void OnRightArrowClicked(object sender, EventArgs e)
        {
            double parametersListWidth = ParametersListView.Width;
            if (!(ParametersListView.Content is StackLayout stackLayout)) 
                return;
            double spacing = stackLayout.Spacing;
            double width = stackLayout.Width;
            var children = stackLayout.Children;
            if (children == null || children.Count == 0) 
                return;
            var itemWidth = children[0].Width;
            var scrollPoint = ParametersListView.ScrollX;
            // Already at the right limit, which is the content width minus the viewport width.
            if (Math.Abs(scrollPoint - (width - parametersListWidth)) < Epsilon) 
                return;
            double mod = scrollPoint % (itemWidth + spacing - Epsilon);
            double quota = 2.0 * itemWidth / 3.0;
            // With quota ≈ 66.7: at ScrollX 250, mod 30 becomes −30, so the strip snaps back to
            // 330. At ScrollX 300, mod 80 becomes 30, so it jumps ahead to 440.
            mod = mod > quota ? itemWidth - mod + spacing : -mod;
            double destination = scrollPoint + (itemWidth + spacing + mod);
            // The limit is applied only when the current offset is already past it.
            destination = scrollPoint > width - parametersListWidth ? width - parametersListWidth : destination;
            await ParametersListView.ScrollToAsync(destination, 0, true);
        }
    }
}
