/*
 * Routes list interactions to bindable ICommand properties so a bound view model can handle them.
 * The constructor subscribes to ItemSelected and ItemTapped, which run SelectItemCommand and
 * ClickItemCommand. The public OnItemLongPressed runs LongClickItemCommand and is not wired to any
 * event here. Each handler returns early when its command is unset, and checks CanExecute with the
 * item before executing.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace TeltaVia.Views
{
    public class UNListView : ListView
    {
        /// <summary>
        /// RetainElement makes the list keep a cell for each item rather than recycling cells.
        /// </summary>
        public UNListView()
            : base(ListViewCachingStrategy.RetainElement)
        {
            ItemSelected += OnItemSelected;
            ItemTapped += OnItemTapped;
        }

        /// <summary>
        /// Defaults to null and binds one-way, so the view only reads the command from its source.
        /// </summary>
        public static readonly BindableProperty SelectItemCommandProperty = BindableProperty.Create(
            nameof(SelectItemCommand),
            typeof(ICommand),
            typeof(UNListView),
            null,
            BindingMode.OneWay
        );

        public ICommand SelectItemCommand
        {
            get => (ICommand)GetValue(SelectItemCommandProperty);
            set => SetValue(SelectItemCommandProperty, value);
        }

        public static readonly BindableProperty ClickItemCommandProperty = BindableProperty.Create(
            nameof(ClickItemCommand),
            typeof(ICommand),
            typeof(UNListView),
            null,
            BindingMode.OneWay
        );

        public ICommand ClickItemCommand
        {
            get => (ICommand)GetValue(ClickItemCommandProperty);
            set => SetValue(ClickItemCommandProperty, value);
        }

        public static readonly BindableProperty LongClickItemCommandProperty = BindableProperty.Create(
            nameof(LongClickItemCommand),
            typeof(ICommand),
            typeof(UNListView),
            null,
            BindingMode.OneWay
        );

        public ICommand LongClickItemCommand
        {
            get => (ICommand)GetValue(LongClickItemCommandProperty);
            set => SetValue(LongClickItemCommandProperty, value);
        }

        public void OnItemLongPressed(object item)
        {
            if (LongClickItemCommand == null)
            {
                return;
            }

            if (LongClickItemCommand.CanExecute(item))
            {
                LongClickItemCommand.Execute(item);
            }

            // Selection is cleared even when CanExecute refused, so the same row can be chosen
            // again; this raises ItemSelected with a null item if a row was selected.
            SelectedItem = null;
        }

        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (ClickItemCommand == null)
            {
                return;
            }

            if (ClickItemCommand.CanExecute(e.Item))
            {
                ClickItemCommand.Execute(e.Item);
            }

            // As with long press, clearing is skipped only when no command is bound.
            SelectedItem = null;
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (SelectItemCommand == null)
            {
                return;
            }

            // e.SelectedItem is null after a tap or long press clears selection, so CanExecute
            // decides whether that case runs.
            if (SelectItemCommand.CanExecute(e.SelectedItem))
            {
                SelectItemCommand.Execute(e.SelectedItem);
            }
        }
    }
}
