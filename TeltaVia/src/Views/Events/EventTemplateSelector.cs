/*
 * Picks a list cell template for each item: an expanded EventViewModel gets the addition cell, any
 * other EventViewModel the summary cell, and non-event items get null.
 */
using Xamarin.Forms;

using TeltaVia.ViewModels.Events;

namespace TeltaVia.Views.Events
{
    public class EventTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _summaryTemplate;
        private readonly DataTemplate _additionTemplate;
        /// <summary>
        /// Both templates are built once here, so every selection returns one of the same two
        /// instances.
        /// </summary>
        public EventTemplateSelector()
        {
            _summaryTemplate = new DataTemplate(typeof(EventSummaryViewCell));
            _additionTemplate = new DataTemplate(typeof(EventAdditionViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!(item is EventViewModel timesheetViewModel))
                return null;

            if (timesheetViewModel.IsExpanded)
                return _additionTemplate;

            return _summaryTemplate;
        }
    }
}
