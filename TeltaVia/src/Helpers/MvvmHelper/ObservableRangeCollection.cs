using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace TeltaVia.Helpers.MvvmHelper
{
    /// <summary>
    /// ObservableCollection that adds a range of items with a single change notification.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// With Add the notification carries the added items; with Reset it asks for a full
        /// reload. Other actions are not supported.
        /// </summary>
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (notificationMode != NotifyCollectionChangedAction.Add && notificationMode != NotifyCollectionChangedAction.Reset)
            {
                throw new ArgumentException("Mode must be either Add or Reset for AddRange.", nameof(notificationMode));
            }

            CheckReentrancy();

            var startIndex = Count;
            var added = new List<T>();
            foreach (var item in collection)
            {
                Items.Add(item);
                added.Add(item);
            }

            if (added.Count == 0)
            {
                return;
            }

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(notificationMode == NotifyCollectionChangedAction.Reset
                ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)
                : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, startIndex));
        }
    }
}
