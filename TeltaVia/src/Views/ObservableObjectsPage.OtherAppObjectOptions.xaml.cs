/*
 * While the page is visible, it listens for the "ObjectOptionsFinished" event and removes the
 * chosen object from the view model's list when the action is RemoveFromList.
 */
using System;
using Rg.Plugins.Popup.Pages;
using TeltaVia.Api.Models;
using TeltaVia.Extensions;
using TeltaVia.ViewModels;
using TeltaVia.Views.Common;
using TeltaVia.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ObservableObjectsPage : BaseContentPage<ObservableObjectsPageViewModel>
	{
		public ObservableObjectsPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Registration here is paired with removal in OnDisappearing, so a hidden page does
			// not react to the event.
			EventManager.AddHandler(
				"ObjectOptionsFinished",
				ObjectOptionsFinished);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			EventManager.RemoveHandler("ObjectOptionsFinished");
		}

		private void ObjectOptionsFinished(
			object sender,
			EventArgs e)
		{
			// The cast throws if the event is raised with any other EventArgs type.
			var args = (ObjectOptionsArgs) e;
			switch (args.Action)
			{
				// Memorize needs no change on this page.
				case ObjectOptionEnum.Memorize:
					break;

				case ObjectOptionEnum.RemoveFromList:
					ViewModel.RemoveObject(args.ObjectResultId);
					break;
			}
		}
	}
}
