/*
 * Observable collections tagged with a key, or with a key and a sub-key. Each is filled from the
 * given items in a single AddRange call using the Add action.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace TeltaVia.Helpers.MvvmHelper
{
    public class Grouping<TKey, TItem> : ObservableRangeCollection<TItem>
    {
        public TKey Key { get; }

        /// <summary>
        /// Re-exposes the protected inner list publicly; changes made through it bypass the
        /// collection's change notifications.
        /// </summary>
        public new IList<TItem> Items => base.Items;

        public Grouping(TKey key, IEnumerable<TItem> items)
        {
            Key = key;
            AddRange(items, NotifyCollectionChangedAction.Add);
        }
    }

    public class Grouping<TKey, TSubKey, TItem> : ObservableRangeCollection<TItem>
    {
        public TKey Key { get; }

        public TSubKey SubKey { get; }

        public new IList<TItem> Items => base.Items;

        public Grouping(TKey key, TSubKey subkey, IEnumerable<TItem> items)
        {
            Key = key;
            SubKey = subkey;
            AddRange(items, NotifyCollectionChangedAction.Add);
        }
    }
}
