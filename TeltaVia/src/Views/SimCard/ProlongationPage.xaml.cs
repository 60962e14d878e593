/*
 * Handles taps on a list of SIM card groups: a tap gives haptic feedback, flips IsSelected on the
 * group's first card, then clears the list's selected item after a short delay. A shared flag
 * makes taps during that delay do nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TeltaVia.Models.SimCard;
using TeltaVia.ViewModels.SimCard;
using TeltaVia.Views.Common;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.SimCard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProlongationPage : BaseContentPage<ProlongationPageViewModel>
    {
        /// <summary>
        /// True only during the 150 ms wait before SelectedItem is cleared.
        /// </summary>
        private bool _isOnSelectionChangedInProcess;

        public ProlongationPage()
        {
            InitializeComponent();
        }

        private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (_isOnSelectionChangedInProcess)
                return;

            if (!(sender is UNListView listView))
                return;

            HapticFeedback.Perform(HapticFeedbackType.LongPress);

            // Items that are not a SimCardData list, or are empty lists, stop here, after the
            // haptic pulse has already fired.
            if (!(e.Item is List<SimCardData> selected) || selected.Count <= 0)
                return;

            var firstItem = selected.FirstOrDefault();
            if (firstItem != null)
                firstItem.IsSelected = !firstItem.IsSelected;

            // Runs without being awaited, so the handler returns before the selection is cleared.
            Helpers.MvvmHelper.Utils.SafeFireAndForget(ListView_OnItemTappedAsync(listView));
        }

        private async Task ListView_OnItemTappedAsync(UNListView listView)
        {
            _isOnSelectionChangedInProcess = true;
            // The selection stays set for 150 ms before it is reset to null.
            await Task.Delay(150);
            listView.SelectedItem = null;
            _isOnSelectionChangedInProcess = false;
        }
    }
}
