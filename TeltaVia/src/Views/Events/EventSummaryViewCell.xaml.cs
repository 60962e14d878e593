/*
 * List cell whose tap handler runs the bound event view model's map command, passing that view
 * model as the parameter.
 */
using System;
using TeltaVia.ViewModels.Events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Events
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EventSummaryViewCell : ViewCell
    {
		public EventSummaryViewCell ()
		{
			InitializeComponent();
		}

		private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
		{
			var vm = base.BindingContext as EventViewModel;
			// Nothing runs if the binding context isn't an EventViewModel or the command is null.
			vm?.ShowEventOnMapCommand?.Execute(vm);
		}
	}
}
