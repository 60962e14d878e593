/*
 * Shows a titled list of choices built from a dictionary and hands the chosen entry's value back
 * to the page's opener through ResultSource. A tap goes through ItemSelectedCommand, which leaves
 * the tapped item as the only selected one. ContinueCommand then sets the result to that item's Id
 * and closes the page, while CloseCommand marks the result canceled and closes it. Continue with
 * nothing selected shows a toast and leaves the page open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Extensions;
using TeltaVia.Helpers;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TeltaVia.ViewModels.Devices
{
    public class SelectionPageViewModel : BaseViewModel, IResultPageViewModel<string>
    {
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IToastPresenter _toastPresenter;

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public AsyncResultSource<string> ResultSource { get; }

        public ObservableCollection<SelectionItemViewModel> Items
        {
            get => _items;
            set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        private string _title;
        private string _message;
        private ObservableCollection<SelectionItemViewModel> _items;
        
        public AsyncCommand ContinueCommand { get; }
        public AsyncCommand CloseCommand { get; }

        public SelectionPageViewModel(
            IViewModelPresenter viewModelPresenter,
            IToastPresenter toastPresenter,
            string title,
            Dictionary<string,string> values,
            string message)
        {
            Title = title;
            Message = message;
            _viewModelPresenter = viewModelPresenter;
            _toastPresenter = toastPresenter;
            ResultSource = new AsyncResultSource<string>();
            // Each dictionary key becomes the shown Name and its value becomes the Id returned as
            // the result, so an entry with key "Car" and value "7" shows Car and yields "7". No
            // item starts selected.
            Items = new ObservableCollection<SelectionItemViewModel>(values.Select(x =>  new SelectionItemViewModel(
                x.Key,
                x.Value,
                false
            )));
            ItemSelectedCommand = new Command<SelectionItemViewModel>(ItemSelected);
            ContinueCommand = new AsyncCommand(CompleteSelection);
            CloseCommand = new AsyncCommand(Close);
        }

        public Command<SelectionItemViewModel> ItemSelectedCommand { get; }
        
        private void ItemSelected(SelectionItemViewModel item)
        {
            // Clearing every item first keeps at most one item selected, so CompleteSelection's
            // FirstOrDefault finds exactly the tapped one.
            Items.ForEach(x => x.IsSelected = false);
            item.IsSelected = true;
        }
        
        private async Task Close(CancellationToken ct)
        {
            // The result is marked canceled first and then the page closes; CompleteSelection uses
            // the same order with a value.
            ResultSource.SetCanceled();
            await _viewModelPresenter.CloseViewModelAsync(this);
        }

        private async Task CompleteSelection(CancellationToken ct)
        {
            
            var selectedItem = Items.FirstOrDefault(x => x.IsSelected);
            // With no selection the result stays unset and the page stays open, and the toast is
            // the only feedback.
            if (selectedItem == null)
            {
                _toastPresenter.ShowToast(Strings.MustSelectMessage);
                return;
            }

            ResultSource.SetResult(selectedItem.Id);
            await _viewModelPresenter.CloseViewModelAsync(this);
        }
    }
}
